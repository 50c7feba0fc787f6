/*
 * Merges any number of Update calls made within a frame into one call of updateFunc at the end of
 * that frame. Flush runs updateFunc at once and clears the pending flag, so the scheduled
 * end-of-frame callback then does nothing.
 */
namespace Kitty.State
{
    using System;
    using Core;

    public class FrameUpdateBuffer
    {
        private bool willFlush;
        private Action updateFunc;

        public FrameUpdateBuffer(Action updateFunc)
        {
            if (updateFunc == null)
            {
                throw new ArgumentNullException("updateFunc");
            }
            this.updateFunc = updateFunc;
        }

        public void Update()
        {
            // Only the first Update since the last flush schedules a callback; later calls find
            // willFlush already set.
            if (!willFlush)
            {
                willFlush = true;
                DelayedCallController.WaitForEndOfFrame(OnEndOfFrame);
            }
        }

        public void Flush()
        {
            willFlush = false;
            updateFunc();
        }

        private void OnEndOfFrame()
        {
            // Skips the call if Flush already ran after the callback was scheduled.
            if (willFlush)
            {
                Flush();
            }
        }
    }
}
