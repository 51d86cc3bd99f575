namespace ELROVAN.AutomationManager.Enums
{
    public enum SystemType
    {
        Unknown = 0,                    //Cannot be Discriminating
        Workstation = 1,                //Cannot be Discriminating
        Server = 2,                     //Cannot be Discriminating
        TerminalServer = 3,             //Discriminating part of RMAN7 - Add mode
        OEMCranberrySmartClient = 4,    //Discriminating part of RMAN7 - SC mode
        Linux = 5,                      //Cannot be Discriminating
        HyperDrive = 6,                 //Discriminating part of RMAN9 - HyperDrive
        OSXClient = 7,                  //Cannot be Discriminating
        OSXServer = 8                   //Cannot be Discriminating
    }
}
