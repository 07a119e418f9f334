# Remediation: sends the put or exec document of setting {7} to method {4} of {2}:{3}.
# Writes and exits with the method's return value (0 = done).
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Remediation.log'
$name = @'
{7}
'@
$payload = @'
{6}
'@
try {{
    $result = Invoke-CimMethod -Namespace '{2}' -ClassName '{3}' -MethodName '{4}' -Arguments @{{ xml = $payload }} -ErrorAction Stop
    $code = [int]$result.ReturnValue
}}
catch {{
    "$(Get-Date -Format s) $name : $($_.Exception.Message)" | Out-File $logFile -Append
    $code = 1
}}
"$(Get-Date -Format s) $name : {4} returned $code" | Out-File $logFile -Append
Write-Output $code
[System.Environment]::Exit($code)
