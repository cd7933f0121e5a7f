using System;

namespace RemovePreWiXPCST
{
	public static class Program
	{
	    public static void Main(string[] args)
	    {
			try
            {
				// An empty array throws IndexOutOfRangeException here, which the outer catch also
				// swallows.
				if (args == null || args[0] == null)
                {
					throw new ArgumentNullException("args");
                }
				uint index = 0;
                System.Text.StringBuilder productCode = new System.Text.StringBuilder(39);  // setup an empty string buffer for the output (guid strings are always 38+null length)

                // list all products registered directly to our UpgradeCode product (i.e. our previous versions)
                while (NativeMethods.MsiEnumRelatedProducts(args[0], 0, index, productCode) == 0)  // product code output of MsiEnumRelatedProducts is null terminated
                {
                    string prod = productCode.ToString();
					// Strings passed as output buffers are not written back by the marshaller;
					// these only give the call room, and the results are never read.
					string installedProductCodeBuffer = new String('\0', 40);
					uint context = 0;
					string sidBuffer = new String('\0', 300);
					// Character count of sidBuffer, matching its length of 300.
					uint sidBufferLength = 300;

					// Asks for the product under any context; only a zero return with a
					// non-machine context triggers removal, so per-user and managed copies go and
					// machine-wide ones stay.
					if (NativeMethods.MsiEnumProductsEx(prod, "s-1-1-0", (uint)NativeMethods.MsiInstallContext.All, 0, installedProductCodeBuffer, out context, sidBuffer, ref sidBufferLength) == 0 &&
						context != (uint)NativeMethods.MsiInstallContext.Machine)
                    {
                        // use the built-in uninstallation routine, so that a standard uninstall happens
						NativeMethods.MsiConfigureProduct(prod, (int)NativeMethods.InstallLevel.Default, NativeMethods.InstallState.Absent);
                    }

                    // Indexes must rise by one per call; the loop ends at the first non-zero
                    // return, including when no more related products exist.
                    index++;
                    productCode = new System.Text.StringBuilder(39);  // reinit the buffer for next call
                }
			}
			catch {} // silently ignore any errors as the uninstaller doesn't care about the results
		}
	}

	// pinvoke interop for raw Windows APIs
    static class NativeMethods
    {
        [System.Runtime.InteropServices.DllImport("msi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern uint MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint lpProductIndex, System.Text.StringBuilder lpProductBuf);

		[System.Runtime.InteropServices.DllImport("msi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, ExactSpelling = true, EntryPoint = "MsiEnumProductsExW")]
		internal static extern uint MsiEnumProductsEx(string szProductCode, string szUserSid, uint dwContext, uint dwIndex, string szInstalledProductCode, out uint pdwInstalledProductContext, string szSid, ref uint pccSid);

		[System.Runtime.InteropServices.DllImport("msi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal static extern uint MsiConfigureProduct(string szProductCode, int iInstallLevel, InstallState eInstallState);

        internal enum MsiInstallContext
        {
            None = 0,
            UserManaged = 1, 
            UserUnmanaged = 2, 
            Machine = 4,
            /// <summary>
            /// Adds up to 7, the bit flags of all three contexts.
            /// </summary>
            All = UserManaged + UserUnmanaged + Machine
        }

        internal enum InstallState
        {
            NotUsed = -7,
            BadConfig = -6,
            Incomplete = -5,
            SourceAbsent = -4,
            MoreData = -3,
            InvalidArg = -2,
            Unknown = -1,
            Broken = 0,
            Advertised = 1,
            /// <summary>
            /// Shares the value 1 with Advertised, so the two names are interchangeable.
            /// </summary>
            Removed = 1,
            Absent = 2,
            Local = 3,
            Source = 4,
            Default = 5
        }

		internal enum InstallLevel
		{
			/// <summary>
			/// Zero selects the product's default feature level when passed to MsiConfigureProduct.
			/// </summary>
			Default = 0,
			Minimum = 1,
			Maximum = 0xFFFF
		}
    }
}
