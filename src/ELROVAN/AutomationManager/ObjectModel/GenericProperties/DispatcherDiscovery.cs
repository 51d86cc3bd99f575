/*
 * Holds how dispatchers are located: whether autodetection is on, a list of known addresses, and
 * whether autodetection is tried first. The defaults are autodetection on, an empty list and
 * autodetection not tried first. Equals compares all three values and passes the list comparison
 * to the list's own Equals. Any exception is reported through the shared handler and makes Equals
 * return false.
 */
using System;
using ELROVAN.AutomationManager.ObjectModel.ComponentProperties;
using GalvoMex;

namespace ELROVAN.AutomationManager.ObjectModel.GenericProperties
{
    public class DispatcherDiscovery
    {
        public DispatcherDiscovery()
        {
            Autodetect = true;
            AddressList = new DispatcherAddressList();
            FirstTryAutodetect = false;
        }

        public bool Autodetect { get; set; }

        public DispatcherAddressList AddressList { get; set; }

        public bool FirstTryAutodetect { get; set; }

        public bool Equals(DispatcherDiscovery dispatcherDiscovery)
        {
            bool result = false;

            try
            {
                // A null argument short-circuits to false before the list is touched. A null
                // AddressList on this side throws inside the try, so the catch runs and false is
                // returned.
                if (dispatcherDiscovery != null
                    && Autodetect == dispatcherDiscovery.Autodetect
                    && AddressList.Equals(dispatcherDiscovery.AddressList)
                    && FirstTryAutodetect == dispatcherDiscovery.FirstTryAutodetect)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                GalvoMex.ExceptionHandler.HandleException(e);
            }

            return result;
        }
    }
}
