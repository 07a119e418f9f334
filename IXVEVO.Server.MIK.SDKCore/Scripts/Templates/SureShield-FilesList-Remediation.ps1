# SureShield path list remediation: encodes every path of setting {5} and puts them all
# in one document through method {4} of {2}:{3}.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Remediation.log'
{6}
{7}
$document = @"
<si:siam xmlns:si='urn:siam'>
{8}
</si:siam>
"@
try {{
    $code = [int](Invoke-CimMethod -Namespace '{2}' -ClassName '{3}' -MethodName '{4}' -Arguments @{{ xml = $document }} -ErrorAction Stop).ReturnValue
}}
catch {{
    "$(Get-Date -Format s) {5} : $($_.Exception.Message)" | Out-File $logFile -Append
    $code = 1
}}
"$(Get-Date -Format s) {5} : {4} returned $code" | Out-File $logFile -Append
Write-Output $code
[System.Environment]::Exit($code)
