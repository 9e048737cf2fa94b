// Stand-in for the Spine runtime (namespace Spine): skeletons with no skeleton data behind them.
// Only the types and members the project's Externs name.
namespace Spine
{
    public class Skeleton
    {
        // No bones or slots: the setup pose is already the pose.
        public void SetToSetupPose() { }

        // No attachments, so the bounds are an empty rectangle at the origin.
        public void GetBounds(out float x, out float y, out float width, out float height, ref float[] vertexBuffer)
        {
            x = y = width = height = 0;
        }
    }

    public class TrackEntry { }

    public class AnimationState { }
}
