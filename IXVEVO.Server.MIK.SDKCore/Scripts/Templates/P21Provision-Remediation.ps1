# Security provisioning remediation: runs the signed command {7} ({8}) through method {4} of {2}:{3},
# then, when the policy asks for it, the signed put that turns enhanced BIOS authentication on or off and the signed local access key put.
$logFolder = {0}
$null = New-Item -ItemType Directory -Force -Path $logFolder
$logFile = Join-Path $logFolder 'Remediation.log'
function Send([string]$method, [string]$document) {{
    try {{ $code = [int](Invoke-CimMethod -Namespace '{2}' -ClassName '{3}' -MethodName $method -Arguments @{{ xml = $document }} -ErrorAction Stop).ReturnValue }}
    catch {{ "$(Get-Date -Format s) $($_.Exception.Message)" | Out-File $logFile -Append; $code = 1 }}
    "$(Get-Date -Format s) $method returned $code (policy {10} version {11}, counter {18})" | Out-File $logFile -Append
    return $code
}}
$command = @'
{6}
'@
$enable = @'
{14}
'@
$disable = @'
{15}
'@
$accessKey = @'
{16}
'@
$code = Send '{4}' $command
if ($code -eq 0 -and '{12}' -match 'true') {{
    $code = Send 'put' $(if ('{13}' -match 'true') {{ $enable }} else {{ $disable }})
    if ($code -eq 0 -and $accessKey -match '\S') {{ $code = Send 'put' $accessKey }}
}}
Write-Output $code
[System.Environment]::Exit($code)
