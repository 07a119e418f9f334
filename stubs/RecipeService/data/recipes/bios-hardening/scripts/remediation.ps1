# Test data of the recipe service stand-in: remediation script template of the bios-hardening recipe.
# Log folder {0}, item {1}, setting {7} = {8}
$bios = Get-CimInstance -Namespace '{2}' -ClassName {3}
Invoke-CimMethod -InputObject $bios -MethodName {4} -Arguments @{{ Name = '{7}'; Value = '{8}'; Password = '' }}
