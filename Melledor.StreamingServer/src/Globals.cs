namespace Melledor.StreamingServer
{
    using System;
    using System.Threading;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Locking wrapper to examine stack lock ups
    /// </summary>
    class Globals
    {
        private const int TIMEOUT_PERIOD_MS = 5000; // wait period for each attempt at the lock

        private const string STACK_LOCK_FILE_NAME = "stacklock.txt";

        public const char Space = ' ';
        public const char Comma = ',';

        /// <summary>
        /// Verify if the lock slot is available. If so, perform the action. If not, keep trying 
        /// until it becomes available.
        /// </summary>
        /// <param name="lockObject"></param>
        /// <param name="lockObjectName"></param>
        /// <param name="action"></param>
        /// <param name="lineNumber"></param>
        /// <param name="caller"></param>
        /// <param name="filepath"></param>
        public static void MyLock(Object lockObject, string lockObjectName, Action action, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null, [CallerFilePath] string filepath = null)
        {
            // Each TryEnter gives up after five seconds, and the empty loop body tries again, so
            // this waits with no limit, just as a plain lock would. The lock name and the caller
            // information are never used here.
            while (!Monitor.TryEnter(lockObject, TIMEOUT_PERIOD_MS))
            {
            }

            try
            {
                // Monitor.Exit in the finally releases the lock even when the action throws, and
                // the exception still reaches the caller.
                action();
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Verify if the lock slot is available. If so, perform the action. If not kept trying for the time out interval and return
        /// with out expescuting the function
        /// </summary>
        /// <param name="lockObject"></param>
        /// <param name="lockObjectName"></param>
        /// <param name="action"></param>
        /// <param name="timeOutMS"></param>
        /// <param name="lineNumber"></param>
        /// <param name="caller"></param>
        /// <param name="filepath"></param>
        public static void MyLockTimed(Object lockObject, string lockObjectName, Action action, int timeOutMS, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null, [CallerFilePath] string filepath = null)
        {
            // If the lock cannot be taken within timeOutMS, the action is skipped with no error
            // and no return value, so the caller cannot tell a skipped run from a finished one.
            if (Monitor.TryEnter(lockObject, timeOutMS))
            {
                try
                {
                    action();
                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
            }
        }

       
        /// <summary>
        /// This is the same unlimited retry as MyLock, but it hands back the action's result. If
        /// the action throws, the exception goes to the caller and the false default is never
        /// returned.
        /// </summary>
        public static bool MyLockToReturn(Object lockObject, string lockObjectName, Func<bool> action, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null, [CallerFilePath] string filepath = null)
        {
            while (!Monitor.TryEnter(lockObject, TIMEOUT_PERIOD_MS))
            {
            }
            bool returnValue = false;
            try
            {
                returnValue = action();
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return returnValue;
        }

        
        /// <summary>
        /// The typed form of MyLockToReturn: MyLock, handing back the action's result.
        /// </summary>
        public static T MyLockToReturn<T>(Object lockObject, string lockObjectName, Func<T> action, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null, [CallerFilePath] string filepath = null)
        {
            T result = default(T);
            MyLock(lockObject, lockObjectName, () => { result = action(); });
            return result;
        }

        /// <summary>
        /// This is the object-returning form of MyLockToReturn. The caller has to cast the result
        /// back to the type it expects.
        /// </summary>
        public static Object MyLockToReturnObject(Object lockObject, string lockObjectName, Func<Object> action, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null, [CallerFilePath] string filepath = null)
        {
            while (!Monitor.TryEnter(lockObject, TIMEOUT_PERIOD_MS))
            {
            }
            Object returnObject = null;
            try
            {
                returnObject = action();
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return returnObject;
        }

     
    }      
}
