# Test data of the recipe service stand-in: the recipe's check script.
Write-Output 'Recipe check'
