// Stand-in for OpenNETCF.Threading.NamedMutex: hands on to System.Threading.Mutex. Mono's named
// mutexes are known only inside their own process, so the name is also taken as a lock on a file
// in the temporary folder, which every process of the machine sees and which ends with its holder.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OpenNETCF.Threading
{
    public class NamedMutex
    {
        const int O_RDWR = 2, O_CREAT = 0x40, LOCK_EX = 2, LOCK_NB = 4;

        [DllImport("libc")]
        static extern int open(string path, int flags, int mode);
        [DllImport("libc")]
        static extern int flock(int fd, int operation);

        readonly System.Threading.Mutex mutex;

        public NamedMutex(bool initiallyOwned, string name, out bool createdNew)
        {
            mutex = new System.Threading.Mutex(initiallyOwned, name, out createdNew);
            int fd = open(Path.Combine(Path.GetTempPath(), name + ".mutex"), O_RDWR | O_CREAT, Convert.ToInt32("666", 8));
            createdNew = createdNew && fd >= 0 && flock(fd, LOCK_EX | LOCK_NB) == 0;
        }
    }
}
