rem Test data of the recipe service stand-in: the recipe's setup script.
@echo off
echo Recipe setup %*
