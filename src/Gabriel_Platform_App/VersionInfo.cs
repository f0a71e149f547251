/// <summary>
/// Holds the product file version as a compile-time constant string.
/// </summary>
internal struct VersionInfo
{
	internal struct product
	{
		public const string FileVersion = "1.13.0";
	}
}
