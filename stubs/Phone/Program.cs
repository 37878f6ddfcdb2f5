// Stand-in phone as a program: settings from the command line, one typed command a line.
using System;
using System.IO;

namespace PelnoVo.Phone
{
    static class Program
    {
        static void Main(string[] args)
        {
            string db = Path.GetFullPath("pelnovo.db3"), lookup = null, camera = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--db": db = Path.GetFullPath(args[i + 1]); break;
                    case "--lookup": lookup = args[i + 1]; break;
                    case "--camera": camera = Path.GetFullPath(args[i + 1]); break;
                }
            }
            var phone = Phone.Start(db, lookup, camera);
            Console.Write(phone.Screen + "> ");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.Write(phone.Do(line) + "> ");
            }
        }
    }
}
