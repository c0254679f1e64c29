/*
 * Starts the update controller from two command-line arguments, then waits forever so the timer
 * keeps polling.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SmartBoardService
{
    class Program
    {
        // Kullanım: SmartBoardService <ana klasör> <sürüm>
        static async Task Main(string[] args)
        {
            await new AppKontrol(args[0], args[1]).Baslat();
            await Task.Delay(Timeout.Infinite);
        }
    }
}
