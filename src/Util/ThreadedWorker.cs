/**
 * Example:
 * 
 * // Setup parameters for the threaded task.
 * List<Card> allCards = new List<Card>();
 * UnityAction taskMethod = () => {
 *     // Do some longer task here.
 *     foreach (Card card in allCards)
 *     {
 *         // Work on a card.
 *     }
 * };
 * UnityAction onTaskFinish = () => {
 *     // Do something after the task is all done.  Not called until Finish() is called from
 *     // main Unity thread.
 * };
 * worker.StartTask(taskMethod, onTaskFinish);  // Launch the task.
 * 
 * 
 * // Check for task completion separately.
 * while (worker.Busy)
 * {
 *     // Keep asking if it's done...
 * }
 */
using UnityEngine;
using System.Threading;

/// Some thread management code.

namespace Util
{
    /// <summary>
    /// A small Task that launches from SingleTaskThreadedWorker.
    /// </summary>
    public class ThreadedTask
    {
        private UnityEngine.Events.UnityAction task;
        private UnityEngine.Events.UnityAction onFinish;
        /// <summary>
        /// Written on the worker thread and read on the main thread without a lock or volatile.
        /// </summary>
        bool done = false;

        public ThreadedTask(UnityEngine.Events.UnityAction task, UnityEngine.Events.UnityAction onFinish)
        {
            this.task = task;
            this.onFinish = onFinish;
        }

        public void Execute()
        {
            if (task != null)
            {
                try
                {
                    task.Invoke();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // Set even when there is no task, so a null task finishes on the next Update.
            done = true;

            // Don't invoke the Finish method from the background thread.  Return to
            // the main Unity thread for that.
        }

        public bool IsDone
        {
            get { return done; }
        }

        public void Finish()
        {
            if (onFinish != null)
            {
                onFinish.Invoke();
            }
        }
    }


    /// <summary>
    /// Launch a task in the background.  Check for completion in the Update() loop.
    /// </summary>
    public class SingleTaskThreadedWorker
    {
        private Thread thread;
        private ThreadedTask currentTask;

        /// <summary>
        /// Call this when the thing is instantiated and ready to go.
        /// </summary>
        public void Initialize()
        {
            // The thread loops forever and is not a background thread, so Kill must be called or
            // it keeps running.
            thread = new Thread(WorkerLoop);
            thread.Start();
        }

        /// <summary>
        /// Execute thread.  Watches for a new task to appear and launches it.
        /// </summary>
        private void WorkerLoop()
        {
            while (true)
            {
                // A finished task stays in currentTask until Update clears it, so the loop just
                // sleeps meanwhile.
                if (currentTask != null && !currentTask.IsDone)
                {
                    currentTask.Execute();
                }
                else
                {
                    // Polls every 200 ms, so a new task can wait up to that long before it starts.
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>
        /// Can't start a task when the worker is busy.
        /// </summary>
        public bool Busy
        {
            // Stays busy after the work ends, until Update has run onFinish on the main thread.
            get { return !(currentTask == null); }
        }

        /// <summary>
        /// Start a threaded task.
        /// </summary>
        public void StartTask(UnityEngine.Events.UnityAction task, UnityEngine.Events.UnityAction onFinish)
        {
            // A call while busy is dropped without notice.
            if (!Busy)
            {
                currentTask = new ThreadedTask(task, onFinish);
            }
        }

        /// <summary>
        /// Catch when a thread finishes in Update().
        /// </summary>
        public void Update()
        {
            if (currentTask != null && currentTask.IsDone)
            {
                // Update must be called from the main thread so onFinish runs there.
                currentTask.Finish();
                currentTask = null;
            }
        }

        /// <summary>
        /// Kill it.
        /// </summary>
        public void Kill()
        {
            if (currentTask != null && !currentTask.IsDone)
            {
                Debug.LogWarning("Warning: SingleTaskThreadedWorker killed before task finished.");
            }
            // Throws if Initialize was never called, since thread is still null.
            thread.Abort();
            thread = null;
            currentTask = null;
        }
    }

}
