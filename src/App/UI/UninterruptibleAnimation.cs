/*
 * Runs an enumerator one step per Update call while holding UIManager's orientation lock for a
 * dialog, taken in the constructor. When the enumerator finishes, done is set and Release gives
 * the lock back; Done reports this to the caller.
 */
using System.Collections;

namespace App.UI
{
    public class UninterruptibleAnimation
    {
        BaseDialogLogic baseDialogLogic;
        IEnumerator anim;
        bool done = false;

        public UninterruptibleAnimation(BaseDialogLogic baseDialogLogic, IEnumerator anim)
        {
            this.baseDialogLogic = baseDialogLogic;
            this.anim = anim;
            UIManager.Instance.AcquireOrientationLock(baseDialogLogic);
        }

        public void Update()
        {
            if (anim != null)
            {
                if (!anim.MoveNext())
                    done = true;
            }

            if (done)
            {
                Release();
            }
        }

        public void Release()
        {
            UIManager.Instance.ReleaseOrientationLock(baseDialogLogic);
        }

        public bool Done()
        {
            return done;
        }
    }
}
