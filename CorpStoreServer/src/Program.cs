/*
 * Entry point: creates a Main and passes it all command-line arguments.
 */
namespace CorpStoreServer
{
    class Program
    {
        static void Main(string[] args)
        {
            var main = new Main();
            main.Run(args);
        }
    }
}
