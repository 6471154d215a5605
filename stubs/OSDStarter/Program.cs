/*
 * Stand-in for the Online Signature Desktop's starter, OSDStarter.exe; not the real program.
 * Given a file's path it reads the file and records the path and its size in bytes, printed and
 * appended to received.txt beside itself, where the real program would open it for signing.
 * Given no argument it registers itself as the install does: its folder as ProgDir under HKLM.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace OSDStarter
{
    static class Program
    {
        static void Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            if (args.Length == 0)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Alrania\Online Signature Desktop"))
                {
                    key.SetValue("ProgDir", folder);
                }
                Console.WriteLine("Registered ProgDir: " + folder);
                return;
            }
            string line = args[0] + " " + File.ReadAllBytes(args[0]).Length;
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(folder, "received.txt"), line + Environment.NewLine);
        }
    }
}
