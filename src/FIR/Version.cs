using System;

namespace FIR
{
	/// <summary>
	/// Application version, guidelines:
	/// When submitting a release candidate (experimental build/user testing) simply increment the build number
	/// When submitting a public app (application appears in stores) then increment both version and build number
	/// </summary>
	public static class Version
	{
		/// <summary>
		/// Application version in form MAJOR.MINOR.PATCH, git-describe format (except prefix v), see http://semver.org/spec/v1.0.0.html
		/// </summary>
		/// MAJOR version when you make incompatible API changes,
		/// MINOR version when you add functionality in a backwards-compatible manner, and
		/// PATCH version when you make backwards-compatible bug fixes.
		public const string VERSION = "0.5.2";
		
		/// <summary>
		/// Remote Conf / UrbanAirship Entry Build Code
		/// Modify this in case you need to make a testFlight/user test via remote conf and switching off certain features via ua.
		/// Think of this as a testing variable that is not really part of the version (nonsense)
		///
		/// Recap: When you modify sourcecode set it to 99.
		/// When you post a testFlight or distribute it without changes to buildnr or version modify it to 98
		/// </summary>
		public const int BUILD = 99;

		/// <summary>
		/// Combined version for legacy compatibility
		/// </summary>
		public static readonly string CompleteVersion = VERSION + '.' + BUILD;
	}
}
