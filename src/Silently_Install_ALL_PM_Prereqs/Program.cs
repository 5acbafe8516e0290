using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace SilentlyInstallPMPrereqs
{
	internal class Program
	{
		private static void Main()
		{
			// Set the console title.
			Console.Title = "Silently_Install_ALL_PM_Prereqs.exe";

			// Display the introduction message.
			DisplayIntroduction();

			// Prompt for confirmation to proceed with the installation
			PromptForConfirmation();
		}

		/// <summary>
		/// Blocks on a key press so the notes stay on screen until the confirmation prompt clears
		/// it.
		/// </summary>
		private static void DisplayIntroduction()
		{
			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.WriteLine("Silently_Install_ALL_PM_Prereqs.exe silently installs all necessary third-party applications/libraries,");
			Console.WriteLine("   for PM. The utility contains logic to cursor through ALL .exe's, in the same working directory as   ");
			Console.WriteLine("      this utility, and install them automatically. Additional .exe's may be added to the working      ");
			Console.WriteLine("         directory with no additional code changes. The application also cleans up the remnant         ");
			Console.WriteLine("                       VisualBasicPowerPacksSetup temporary files after install.                       ");
			Console.WriteLine("                                 Written by: Chris Palmers 06/27/2023                                  ");
			Console.WriteLine();
			Console.ForegroundColor = ConsoleColor.Red;
			Console.WriteLine("Code changes would only be required if the VCRedist/Powerpack installs switches are changed OR");
			Console.WriteLine("          new applications/libraries will need to be installed using .msi packages.           ");
			Console.WriteLine("                  IF this occurs, please get with me to update this utility.                  ");
			Console.WriteLine();
			Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine("Press any key to continue... ");
			Console.ReadKey();
		}

		private static void PromptForConfirmation()
		{
			// Repeats until the reply is exactly y or n, ignoring case; surrounding spaces make it
			// invalid.
			while (true)
			{
				Console.Clear();

				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine("Are you sure you want to install all necessary PM prereqs now?");
				Console.WriteLine();
				Console.ForegroundColor = ConsoleColor.White;
				Console.WriteLine("y = Yes");
				Console.WriteLine("n = No");
				Console.WriteLine();
				Console.Write("Choice: ");
				string input = Console.ReadLine();

				if (input.Equals("y", StringComparison.OrdinalIgnoreCase))
				{
					// Perform installation if user input is 'y'.
					PerformInstallation();
					break; // Exit the loop after successful installation.
				}
				else if (input.Equals("n", StringComparison.OrdinalIgnoreCase))
				{
					Console.Clear();

					// Cancel installation if user input is 'n'.
					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine("Installation cancelled!");
					Console.WriteLine();
					Console.ForegroundColor = ConsoleColor.White;
					Console.WriteLine("Press any key to continue...");
					Console.ReadKey();

					break;
				}
				else
				{
					Console.WriteLine();

					// Prompt the user again with a proper message if the input is not 'y' or 'n'.
					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine("Invalid response. Please enter either 'y' or 'n'.");
					Console.WriteLine();
					Console.ForegroundColor = ConsoleColor.White;
					Console.WriteLine("Press any key to continue...");
					Console.ReadKey();
				}
			}
		}

		/// <summary>
		/// Runs every other .exe in the working directory, one at a time, then prompts for a reboot
		/// only if some installer returned 3010. The utility is skipped only by its fixed file
		/// name, so a renamed copy would launch itself. With no installers, the column width falls
		/// back to 0 and only the summary and cleanup run.
		/// </summary>
		private static void PerformInstallation()
		{
			Console.Clear();

			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.WriteLine("Installing all necessary PM prereqs now!");
			Console.WriteLine();

			// Get the current working directory.
			string currentDirectory = Directory.GetCurrentDirectory();

			// Get all .exe files in the current directory.
			string[] installers = Directory.GetFiles(currentDirectory, "*.exe")
				.Where(file => !string.Equals(Path.GetFileName(file), "Silently_Install_ALL_PM_Prereqs.exe", StringComparison.OrdinalIgnoreCase))
				.ToArray();

			// Calculate the maximum width needed for the installer names and reboot messages.
			int maxInstallerNameWidth = installers.Select(installer => Path.GetFileNameWithoutExtension(installer).Length).DefaultIfEmpty(0).Max();

			bool rebootRequired = false;
			// Iterate through each .exe and silently install them by filename.
			foreach (string installer in installers)
			{
				// A failure to start one installer is reported, and the loop moves on to the next
				// file.
				try
				{
					string[] argumentList = GetArgumentList(installer);

					// UseShellExecute must stay false for CreateNoWindow to take effect.
					ProcessStartInfo startInfo = new ProcessStartInfo(installer)
					{
						UseShellExecute = false,
						CreateNoWindow = true
					};

					if (argumentList.Length > 0)
					{
						// The switches are joined with single spaces, e.g. "/q /norestart".
						startInfo.Arguments = string.Join(" ", argumentList);
					}

					Process process = Process.Start(startInfo);
					// Waiting keeps the installs strictly sequential, and ExitCode can only be
					// read once the process has exited.
					process.WaitForExit();

					// Only 0 counts as success; 3010 is non-zero, so it prints the FAILED text
					// while still flagging a reboot.
					bool isSuccess = process.ExitCode == 0;
					int exitCode = process.ExitCode;
					string installerName = Path.GetFileNameWithoutExtension(installer);
					string message = isSuccess ? "COMPLETED" : "FAILED (A newer version of this package may already be installed.)";
					ConsoleColor color = isSuccess ? ConsoleColor.Green : ConsoleColor.Red;

					// Adjust horizontal position.
					int horizontalOffset = 5; // Adjust this value as needed.
					// The status column starts 5 past the longest name, e.g. a 20-character name
					// puts every status at column 25.
					int adjustedPosition = maxInstallerNameWidth + horizontalOffset;

					// Write installer name.
					Console.ForegroundColor = ConsoleColor.White;
					Console.Write(installerName);

					// Set the cursor position and write the message.
					Console.SetCursorPosition(adjustedPosition, Console.CursorTop);
					Console.ForegroundColor = color;
					Console.WriteLine(message);

					// Flag a reboot if exit code is 3010 (requires_reboot).
					if (exitCode == 3010)
					{
						rebootRequired = true;
					}
				}
				catch (Exception ex)
				{
					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine($"An error occurred: {ex.Message}");
				}
			}

			// Prompt the user that installation has completed successfully.
			Console.WriteLine();
			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.WriteLine("All necessary prereqs for PM have been installed!");
			Console.WriteLine();
			Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine("Press any key to continue...");
			Console.ReadKey();

			// Every branch runs CleanUpFiles, and on reboot it runs before shutdown so the
			// deletions finish first.
			if (rebootRequired)
			{
				bool reboot = PromptForReboot();

				if (reboot)
				{
					// Clean up all remnant files.
					CleanUpFiles();

					Console.Clear();

					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine("The system will now reboot!");
					Console.WriteLine();
					Console.ForegroundColor = ConsoleColor.White;
					Console.WriteLine("Press any key to continue...");
					Console.ReadKey();

					// Reboot the system.
					Process.Start("shutdown", "/r /t 0");
				}
				else
				{
					// Clean up all remnant files.
					CleanUpFiles();

					Console.Clear();

					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine("Please remember to reboot the system before using any applications that might use these packages!");
					Console.WriteLine();
					Console.ForegroundColor = ConsoleColor.White;
					Console.WriteLine("Press any key to continue...");
					Console.ReadKey();
				}
			}
			else
			{
				// Clean up all remnant files.
				CleanUpFiles();
			}
		}

		/// <summary>
		/// Returns true for y and false for n, and repeats the prompt for any other reply.
		/// </summary>
		private static bool PromptForReboot()
		{
			while (true)
			{
				Console.Clear();

				Console.ForegroundColor = ConsoleColor.Red;
				Console.WriteLine("A reboot is required to complete the installation!");
				Console.WriteLine();

				Console.ForegroundColor = ConsoleColor.Yellow;
				Console.WriteLine("Would you like to reboot this system now?");
				Console.WriteLine();
				Console.ForegroundColor = ConsoleColor.White;
				Console.WriteLine("y = Yes");
				Console.WriteLine("n = No");
				Console.WriteLine();
				Console.Write("Choice: ");
				string input = Console.ReadLine();

				if (input.Equals("y", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				else if (input.Equals("n", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
				else
				{
					// Prompt the user again with a proper message if the input is not 'y' or 'n'.
					Console.WriteLine();
					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine("Invalid response. Please enter either 'y' or 'n'.");
					Console.WriteLine();
					Console.ForegroundColor = ConsoleColor.White;
					Console.WriteLine("Press any key to continue...");
					Console.ReadKey();
				}
			}
		}

		/// <summary>
		/// Deletes the listed remnants from the root folder of each logical drive only, not from
		/// subfolders.
		/// </summary>
		private static void CleanUpFiles()
		{
			// Clean up the files that the VCRedist/Powerpack installers leave behind.
			string[] remnantFiles =
			{
				"eula.*.txt",
				"globdata.ini",
				"install.exe",
				"install.ini",
				"install.res.*.dll",
				"VC_RED.cab",
				"VC_RED.MSI",
				"vcredist.bmp"
			};

			// Get all drives on the system.
			string[] drives = Environment.GetLogicalDrives();

			// Iterate through each drive and delete the remnant files.
			foreach (string drive in drives)
			{
				// A drive that is not ready, or a file that cannot be deleted, ends the work on
				// that drive only; the remaining drives are still processed.
				try
				{
					// Delete matching files in the current drive
					string[] filesToDelete = remnantFiles.SelectMany(file => Directory.GetFiles(drive, file)).ToArray();
					foreach (string fileToDelete in filesToDelete)
					{
						File.Delete(fileToDelete);
					}
				}
				catch (Exception ex)
				{
					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine($"An error occurred while deleting files on drive {drive}: {ex.Message}");
				}
			}

			Console.Clear();

			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.WriteLine("Cleanup is now taking place!");
			Console.WriteLine();

			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine("Cleanup completed!");
			Console.WriteLine();
			Console.ForegroundColor = ConsoleColor.White;
			Console.WriteLine("Press any key to continue...");
			Console.ReadKey();
		}

		/// <summary>
		/// Switches are chosen by exact file name, ignoring case, so a renamed VCRedist file gets
		/// the default switches instead.
		/// </summary>
		private static string[] GetArgumentList(string installer)
		{
			// Visual C++ Redistributable installers that take only the quiet switch.
			string[] vcRedistFiles = {
				"VCRedist 2005 - VC++ 8.0 - SP1 (32bit).exe",
				"VCRedist 2008 - VC++ 9.0 - SP1 (32bit).exe",
				"VCRedist 2005 - VC++ 8.0 - SP1 (64bit).exe",
				"VCRedist 2008 - VC++ 9.0 - SP1 (64bit).exe"
			};

			// Check if the installer is in the list of Visual C++ Redistributable packages.
			if (vcRedistFiles.Contains(Path.GetFileName(installer), StringComparer.OrdinalIgnoreCase))
			{
				// These four packages take only /q; every other file also gets /norestart.
				return new string[] { "/q" }; // Add switch to silently install Visual C++ Redistributable packages.
			}

			// Return the default switches for all other installers.
			return new string[] { "/q", "/norestart" };
		}
	}
}
