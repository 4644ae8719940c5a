@echo off
rem Stand-in for the installer of a custom app, served by stubs/server. It installs nothing: it
rem records the app as installed in the key the launcher reads for it (APPs, then the Uuid), with
rem Notepad as the program that Launch starts.
set "KEY=HKCU\Software\Alririo\DormeRex\APPs\Alririo Creator Space Sample"
reg add "%KEY%" /v InstallPath /t REG_SZ /d "%SystemRoot%\System32\notepad.exe" /f >nul
reg add "%KEY%" /v InstallStatus /t REG_DWORD /d 1 /f >nul
