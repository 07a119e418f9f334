# Recovery image download schedule: stores the switch ({4}), the time and the week days on {2}:{3}.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Remediation.log'
$days = [string[]](@("{6}") -match '\S')
try {{
    $instance = Get-CimInstance -Namespace '{2}' -ClassName '{3}' -ErrorAction Stop | Select-Object -First 1
    Set-CimInstance -InputObject $instance -Property @{{ ScheduleImageDownload = '{4}'; ImageDownloadTime = '{5}'; ImageDownloadDays = $days }} -ErrorAction Stop
    $code = 0
}}
catch {{
    "$(Get-Date -Format s) $($_.Exception.Message)" | Out-File $logFile -Append
    $code = 1
}}
"$(Get-Date -Format s) schedule {4} at {5} on $($days -join ',') (policy {8} version {9}) returned $code" | Out-File $logFile -Append
Write-Output $code
[System.Environment]::Exit($code)
