using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Alrenex.Talvivex.Connector.CSV.Core;

/// <summary>
/// Connects and disconnects a UNC network share with the Windows networking API (mpr.dll).
/// Off Windows a share cannot be mapped by the process: there the CSV data folder is a local or
/// OS-mounted path, ConnectToShare returns 0 without doing anything and DisconnectFromShare does
/// nothing. The service only creates a WindowsUncShare on Windows for a \\ path with a user name.
/// </summary>
internal static class WindowsUncSharePlatform
{
	private const int ResourceTypeDisk = 1;
	internal const int ErrorSessionCredentialConflict = 1219;

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private class NetResource
	{
		public int Scope;
		public int Type;
		public int DisplayType;
		public int Usage;
		public string LocalName;
		public string RemoteName;
		public string Comment;
		public string Provider;
	}

	[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
	private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

	[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
	private static extern int WNetCancelConnection2(string name, int flags, bool force);

	/// <summary>
	/// Returns 0 when connected, or 1219 when a connection to the share already exists with other
	/// credentials; any other result throws.
	/// </summary>
	public static int ConnectToShare(string path, string user, string password)
	{
		if (!OperatingSystem.IsWindows())
			return 0;

		var result = WNetAddConnection2(new NetResource { Type = ResourceTypeDisk, RemoteName = path }, password, user, 0);
		if (result != 0 && result != ErrorSessionCredentialConflict)
			throw new Win32Exception(result);
		return result;
	}

	public static void DisconnectFromShare(string path)
	{
		if (OperatingSystem.IsWindows())
			WNetCancelConnection2(path, 0, true);
	}
}
