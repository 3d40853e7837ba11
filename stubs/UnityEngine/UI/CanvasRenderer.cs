// Stand-in for Unity's CanvasRenderer: the per-object UI renderer component; nothing is drawn.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
	}
}
