# Sure Start remediation: writes setting {7} through method {4} of {2}:{3} with the password document;
# when the firmware refuses it and the policy carries a signed document, that one is sent.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Remediation.log'
$password = @'
{6}
'@
$signed = @'
{9}
'@
$code = 1
foreach ($document in ($password, $signed) -match '\S') {{
    try {{
        $code = [int](Invoke-CimMethod -Namespace '{2}' -ClassName '{3}' -MethodName '{4}' -Arguments @{{ xml = $document }} -ErrorAction Stop).ReturnValue
    }}
    catch {{
        "$(Get-Date -Format s) {7} : $($_.Exception.Message)" | Out-File $logFile -Append
    }}
    "$(Get-Date -Format s) {7} : {4} returned $code" | Out-File $logFile -Append
    if ($code -eq 0) {{ break }}
}}
Write-Output $code
[System.Environment]::Exit($code)
