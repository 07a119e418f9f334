# Platform recovery discovery: prints the current value of {4} read from {2}:{3}.
# When the wanted value is a pattern ({7} = True), a matching value reports the pattern itself.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Discovery.log'
$wanted = @'
{5}
'@
try {{
    $properties = (Get-CimInstance -Namespace '{2}' -ClassName '{3}' -ErrorAction Stop | Select-Object -First 1).CimInstanceProperties
    $current = "$($properties['{4}'].Value)"
    if ('{7}' -eq 'True' -and $current -match $wanted) {{ $current = $wanted }}
}}
catch {{
    "$(Get-Date -Format s) $($_.Exception.Message)" | Out-File $logFile -Append
    $current = 'Non-Compliant'
}}
"$(Get-Date -Format s) {4} = $current (policy {8} version {9})" | Out-File $logFile -Append
Write-Output $current
