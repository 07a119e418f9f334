# Test data of the recipe service stand-in: discovery script template of the bios-hardening recipe.
# Log folder {0}, item {1}
$value = (Get-CimInstance -Namespace '{2}' -ClassName BIOSEnumeration | Where-Object Name -eq '{4}').CurrentValue
if ($value -eq '{5}') {{ Write-Output 'Compliant' }} else {{ Write-Output 'NonCompliant' }}
