/*
 * Console entry point that builds two string lists and takes their lazy set difference, which
 * holds "a" and "d".
 */
using System.Collections.Generic;

using System.Linq;




namespace MicroLecturerMessenger

{
    public class Test1

    {

        static void Main(string[] args)

        {

            List<string> sl1 = new List<string>();

            sl1.Add("a");

            sl1.Add("b");

            sl1.Add("c");

            sl1.Add("d");





            List<string> sl2 = new List<string>() { "b", "c", "e" };



           // Except is deferred, so nothing is evaluated here.
           var es= sl1.Except(sl2);

        }

    }

}
