# SureShield discovery: asks {2}:{3} for its status through {4}. A status equal to the wanted one
# prints the setting value it stands for ("enabled" prints "enable"); any other prints Non-Compliant.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Discovery.log'
try {{
    $status = "$((Invoke-CimMethod -Namespace '{2}' -ClassName '{3}' -MethodName '{4}' -ErrorAction Stop).Status)"
}}
catch {{
    $status = $_.Exception.Message
}}
"$(Get-Date -Format s) {4} = $status (wanted {5})" | Out-File $logFile -Append
if ($status -eq '{5}') {{ Write-Output ('{5}' -replace 'd$', '') }} else {{ Write-Output 'Non-Compliant' }}
