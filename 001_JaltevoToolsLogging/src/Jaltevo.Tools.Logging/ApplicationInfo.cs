using System;
using System.Reflection;

namespace Jaltevo.Tools.Logging
{
    /// <summary>
    /// Assembly and location accessor facade class
    /// </summary>
	internal class ApplicationInfo
	{
		#region Assembly helpers

		/// <summary>
		/// Gets a text-abstract an assembly <c>v[Major].[Minor]</c>
		/// </summary>
		/// <param name="TargetAssembly">Target assembly</param>
		/// <returns>short name in (e.g: <c>Assembly v1.0</c> )</returns>
		public static string GetShortAssemblyName(Assembly TargetAssembly)
		{
			AssemblyName n = TargetAssembly.GetName();
			return string.Format("{0} v.{1}.{2}", ApplicationInfo.GetAssemblyTitleAttribute(TargetAssembly), n.Version.Major, n.Version.Minor);
		}

		/// <summary>
		/// Gets a text-abstract an assembly <c>v[Major].[Minor], (Compiled Date)</c>
		/// </summary>
		/// <param name="TargetAssembly">Target assembly</param>
		/// <returns>short name in (e.g: <c>Assembly v1.0, (2008-10-22)</c> )</returns>
		public static string GetShortAssemblyNameWithDate(Assembly TargetAssembly)
		{
			AssemblyName n = TargetAssembly.GetName();
			return string.Format("{0} v.{1}.{2} ({3})", ApplicationInfo.GetAssemblyTitleAttribute(TargetAssembly), n.Version.Major, n.Version.Minor, ApplicationInfo.ConvertVersionBuildRevisionToDatetime(n.Version));
		}

		/// <summary>
		/// Gets the title attribute text of an assembly
		/// </summary>
		/// <param name="TargetAssembly">Target assembly</param>
		/// <returns>Title attribute text</returns>
		public static string GetAssemblyTitleAttribute(Assembly TargetAssembly)
		{
			// The assembly must carry an AssemblyTitleAttribute; with none, indexing [0] throws.
			return (TargetAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0] as AssemblyTitleAttribute).Title;
		}

		/// <summary>
		/// Gets the copyright attribute text of an assembly
		/// </summary>
		/// <param name="TargetAssembly">Target assembly</param>
		/// <returns>Copyright attribute text</returns>
		public static string GetAssemblyCopyrightAttribute(Assembly TargetAssembly)
		{
			// Same rule as the title: an assembly without AssemblyCopyrightAttribute makes [0]
			// throw.
			return (TargetAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute).Copyright;
		}

		/// <summary>
		/// Converts version's build and revision variables to a datetime
		/// </summary>
		/// <param name="v">Version</param>
		/// <returns><see cref="System.DateTime"/></returns>
		public static DateTime ConvertVersionBuildRevisionToDatetime(Version v)
		{
			// Date is calculated by a start date (2000-01-01) plus a day per build number, plus 2s per revision number
			DateTime d = new DateTime(2000, 1, 1).AddDays(v.Build).AddSeconds(v.Revision * 2);
			// Example: Build 10 and Revision 1800 give the base plus 10 days plus 3600 s, i.e.
			// 01:00 on the eleventh day. The DateTime has no Kind, so daylight saving is judged by
			// the local time zone of the running machine.
			if (d.IsDaylightSavingTime())
			{
                // Add 1h if date is in summertime
				return d.AddHours(1);
			}
			else
			{
				return d;
			}
		}
		#endregion
	}
}
