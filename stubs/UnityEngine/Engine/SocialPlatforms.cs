// Stand-in for Unity's SocialPlatforms: the interfaces a sign-in plug-in implements.
namespace UnityEngine.SocialPlatforms
{
	// Kept (without members) because scripts name the namespace in a using line.
	public interface ILocalUser
	{
	}
}
