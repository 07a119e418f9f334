# SureShield remediation: puts the wanted value of setting {5} through method {4} of {2}:{3}.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Remediation.log'
$value = [System.Security.SecurityElement]::Escape(@'
{6}
'@)
$document = "<si:siam xmlns:si='urn:siam'><si:put_value name='{5}' interpretAs='string'>$value</si:put_value></si:siam>"
try {{
    $code = [int](Invoke-CimMethod -Namespace '{2}' -ClassName '{3}' -MethodName '{4}' -Arguments @{{ xml = $document }} -ErrorAction Stop).ReturnValue
}}
catch {{
    "$(Get-Date -Format s) {5} : $($_.Exception.Message)" | Out-File $logFile -Append
    $code = 1
}}
"$(Get-Date -Format s) {5} = $value : {4} returned $code" | Out-File $logFile -Append
Write-Output $code
[System.Environment]::Exit($code)
