# BIOS setting discovery: prints the current value of {4} read from {2}:{3}.
# A setting the policy does not enforce ({7} = False) reports the wanted value, so it stays compliant.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Discovery.log'
$name = @'
{4}
'@
$value = @'
{5}
'@
if ('{7}' -ne 'False') {{
    try {{
        $setting = (Get-CimInstance -Namespace '{2}' -ClassName '{3}' -ErrorAction Stop | Select-Object -First 1).CimInstanceProperties[$name]
        $value = "$($setting.Value)"
    }}
    catch {{
        $value = 'Non-Compliant'
        "$(Get-Date -Format s) $name : $($_.Exception.Message)" | Out-File $logFile -Append
    }}
}}
"$(Get-Date -Format s) $name = $value (enforced: {7}, access: {8})" | Out-File $logFile -Append
Write-Output $value
