// Stand-in for the post-processing v1 package and the FXAA image effect: components the camera switches on and off;
// nothing is drawn.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
	}

	public static class GraphicsUtils
	{
		public static void Destroy(Object obj)
		{
			if(obj != null)
			{
				Object.Destroy(obj);
			}
		}
	}
}

public class FXAA : UnityEngine.MonoBehaviour
{
}
