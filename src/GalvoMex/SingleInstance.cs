using System.Threading;

namespace GalvoMex
{
    public static class SingleInstance
    {
        private static Mutex _SingleInstanceMutex; // Need a class level member to hold the mutex

        public static bool IsFirstInstance(string mutexName)
        {
            bool result = false;
            if (_SingleInstanceMutex == null)
            {
                _SingleInstanceMutex = new Mutex(true, mutexName, out result);
            }

            // result will be true if we own the named mutex from above lines.  
            // After our application closes, the next one in wont own the mutex and
            // will return false.  We dont need to release the mutex.

            return result;
        }
    }
}
