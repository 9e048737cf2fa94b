// Stand-in for the Spine Unity runtime (namespace Spine.Unity): a skeleton graphic without skeleton data,
// and the coroutine waits, which end at once since no animation ever plays.
using System.Collections;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic
    {
        Skeleton skeleton;

        public Skeleton Skeleton => skeleton ??= new Skeleton();
    }

    public abstract class SpineWait : IEnumerator
    {
        public object Current => null;
        public bool MoveNext() => false;
        public void Reset() { }
    }

    public class WaitForSpineAnimationComplete : SpineWait
    {
        public WaitForSpineAnimationComplete(TrackEntry trackEntry) { }
    }

    public class WaitForSpineTrackEntryEnd : SpineWait
    {
        public WaitForSpineTrackEntryEnd(TrackEntry trackEntry) { }
    }

    public class WaitForSpineEvent : SpineWait
    {
        public WaitForSpineEvent(AnimationState state, string eventName, bool unsubscribeAfterFiring = false) { }
    }
}
