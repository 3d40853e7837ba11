// Stand-in for DOTween's plug-in options (DG.Tweening.Plugins.Options): the per-tween settings of each value type.
using DG.Tweening.Plugins.Core.PathCore;

namespace DG.Tweening.Plugins.Options
{
	public interface IPlugOptions
	{
	}

	public struct FloatOptions : IPlugOptions
	{
	}

	public struct ColorOptions : IPlugOptions
	{
		public bool alphaOnly;
	}

	public struct VectorOptions : IPlugOptions
	{
	}

	public struct PathOptions : IPlugOptions
	{
		public PathMode mode;
		public bool isClosedPath;
		public AxisConstraint lockPositionAxis;
		public AxisConstraint lockRotationAxis;
		public bool hasLookAhead;
		public float lookAhead;
		public bool useLocalPosition;
	}
}
