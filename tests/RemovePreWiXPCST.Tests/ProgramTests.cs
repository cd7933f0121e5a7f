using System.Diagnostics;
using System.IO;
using Xunit;

namespace RemovePreWiXPCST.Tests
{
	/// <summary>
	/// Runs RemovePreWiXPCST.exe under Mono against the msi.dll stand-in (stubs/msi), which it builds with
	/// stubs/msi/build.sh when libmsi.dll.so is not there yet.
	/// </summary>
	public class ProgramTests
	{
		private const string Upgrade = "{5E1A3C2B-0000-4000-8000-000000000001}";

		[Fact]
		public void RemovesPerUserAndManagedProductsAndKeepsPerMachine()
		{
			// The expected result keeps the machine lines and the line under the other first GUID.
			// It drops both user lines under Upgrade, including the one for product 5, which also
			// has a machine line that must stay.
			string list = Path.GetTempFileName();
			File.WriteAllLines(list, new[]
			{
				Upgrade + " {0A000000-0000-4000-8000-000000000001} userunmanaged",
				Upgrade + " {0A000000-0000-4000-8000-000000000002} usermanaged",
				Upgrade + " {0A000000-0000-4000-8000-000000000003} machine",
				"{5E1A3C2B-0000-4000-8000-000000000002} {0A000000-0000-4000-8000-000000000004} userunmanaged",
				Upgrade + " {0A000000-0000-4000-8000-000000000005} machine",
				Upgrade + " {0A000000-0000-4000-8000-000000000005} userunmanaged",
			});

			Assert.Equal(0, Run(list, Upgrade));

			Assert.Equal(new[]
			{
				Upgrade + " {0A000000-0000-4000-8000-000000000003} machine",
				"{5E1A3C2B-0000-4000-8000-000000000002} {0A000000-0000-4000-8000-000000000004} userunmanaged",
				Upgrade + " {0A000000-0000-4000-8000-000000000005} machine",
			}, File.ReadAllLines(list));
		}

		[Fact]
		public void MissingArgumentIsSwallowed()
		{
			string list = Path.GetTempFileName();
			File.WriteAllText(list, Upgrade + " {0A000000-0000-4000-8000-000000000001} userunmanaged\n");

			// With no argument the program still exits with 0 and leaves the list untouched.
			Assert.Equal(0, Run(list));
			Assert.Single(File.ReadAllLines(list));
		}

		private static int Run(string list, params string[] args)
		{
			string stubs = FindStubs();
			if (!File.Exists(Path.Combine(stubs, "libmsi.dll.so")))
			{
				// Blocks until the build script exits.
				Process.Start("bash", "\"" + Path.Combine(stubs, "build.sh") + "\"").WaitForExit();
			}
			var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" " + string.Join(" ", args))
			{
				UseShellExecute = false,
				RedirectStandardError = true,
			};
			start.EnvironmentVariables["MSI_STANDIN_PRODUCTS"] = list;
			// Lets Mono's lookup for msi.dll find libmsi.dll.so in the stubs folder.
			start.EnvironmentVariables["LD_LIBRARY_PATH"] = stubs;
			using (Process process = Process.Start(start))
			{
				// Standard error is read to the end before WaitForExit, so a full pipe cannot
				// stall the child.
				string errors = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.Equal("", errors);
				return process.ExitCode;
			}
		}

		private static string FindStubs()
		{
			string dir = System.AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test output folder to the first ancestor that contains stubs/msi.
			while (!Directory.Exists(Path.Combine(dir, "stubs", "msi")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			return Path.Combine(dir, "stubs", "msi");
		}
	}
}
