/*
 * Adds the certificate file named by the first command-line argument to the local machine's
 * TrustedPeople store. Every error path prints a red message and then waits for console input.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace install_cert {
    class Program {
        static void Main(string[] args) {
            if (args.Length == 0) {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Out.WriteAsync("No arguments have been passed to this exe.  Please specify the name of the public cert to install as a command line parameter.");
                // Blocks until console input arrives, so the message stays visible before Main
                // returns.
                Console.In.Read();
            } else {
                Console.Out.WriteLine("certificate path:" + args[0]);
                // This is a substring test, so a path such as "a.cer.txt" also passes; the file's
                // contents are checked only by the constructor below.
                if (args[0].Contains(".cer") || args[0].Contains(".pfx")) {
                    try {
                        X509Certificate2 x509Certificate2 = new X509Certificate2(args[0]);

                        // Writing to the LocalMachine store usually needs elevated rights; that
                        // failure, or an unreadable file, is reported by the catch.
                        X509Store x509Store = new X509Store(StoreName.TrustedPeople,
                            StoreLocation.LocalMachine);
                        x509Store.Open(OpenFlags.ReadWrite);
                        x509Store.Add(x509Certificate2);
                        x509Store.Close();
                    } catch (Exception exception) {
                        Console.ForegroundColor = ConsoleColor.Red;
                        // Only the exception message is shown, with no type or stack trace.
                        Console.Out.WriteAsync("An unhandled exception occured, please contact administrator: " +
                                               exception.Message);
                        Console.In.Read();
                    }
                } else {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.Out.WriteAsync("Error the provided certificate is not valid");
                    Console.In.Read();
                }
            }
        }
    }
}
