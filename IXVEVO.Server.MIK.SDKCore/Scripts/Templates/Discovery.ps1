# Discovery: prints the current value of setting {4} of the provider class {2}:{3}.
# The configuration item's rule compares this output with the wanted value.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Discovery.log'
$name = @'
{4}
'@
try {{
    $instance = Get-CimInstance -Namespace '{2}' -ClassName '{3}' -ErrorAction Stop | Select-Object -First 1
    $value = "$($instance.CimInstanceProperties[$name].Value)"
    "$(Get-Date -Format s) $name = $value" | Out-File $logFile -Append
    Write-Output $value
}}
catch {{
    "$(Get-Date -Format s) $name : $($_.Exception.Message)" | Out-File $logFile -Append
    Write-Output 'Non-Compliant'
}}
