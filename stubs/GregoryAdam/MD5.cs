// Stand-in for GregoryAdam.Base.Security.Hashing.MD5 (Gregory Adam's hashing helper, not served by
// NuGet here): hands the hashing on to System.Security.Cryptography.MD5.
namespace GregoryAdam.Base.Security.Hashing
{
	public class MD5
	{
		/// <summary>The 16-byte MD5 digest of the bytes.</summary>
		public byte[] Hash(byte[] bytes)
		{
			return System.Security.Cryptography.MD5.HashData(bytes);
		}
	}
}
