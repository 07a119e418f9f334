# Task sequence step: sends the document that sets {0} to method {5} of {3}:{4}.
# The step fails when the method does not return 0.
$document = @'
{2}
'@
try {{
    $code = [int](Invoke-CimMethod -Namespace '{3}' -ClassName '{4}' -MethodName '{5}' -Arguments @{{ xml = $document }} -ErrorAction Stop).ReturnValue
}}
catch {{
    Write-Output $_.Exception.Message
    $code = 1
}}
Write-Output "{0} : {5} returned $code"
exit $code
