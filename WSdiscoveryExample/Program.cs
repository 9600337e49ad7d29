using System;
using System.Threading;
using WSdiscoveryMIX;

namespace WSdiscoveryExample {

    // Finds the ONVIF cameras and prints what it found.
    class Program {
        static void Main(string[] args) {
            Discoverer discoverer = new Discoverer();
            // The constructor starts an asynchronous find; poll until it completes.
            while (!discoverer.IsDiscoveryFinished())
                Thread.Sleep(100);

            // The three lists fill independently, so their counts can differ and index i need not
            // be the same camera in each.
            Console.WriteLine(discoverer.GetOnvifAddrNum() + " addresses");
            for (int i = 0; i < discoverer.GetOnvifAddrNum(); i++)
                Console.WriteLine("  " + discoverer.GetOnvifAddr(i));
            Console.WriteLine(discoverer.GetOnvifNameNum() + " names");
            for (int i = 0; i < discoverer.GetOnvifNameNum(); i++)
                Console.WriteLine("  " + discoverer.GetOnvifName(i));
            Console.WriteLine(discoverer.GetOnvifServiceNum() + " services");
            for (int i = 0; i < discoverer.GetOnvifServiceNum(); i++)
                Console.WriteLine("  " + discoverer.GetOnvifService(i));
        }
    }
}
