namespace MiriNex
{
  //======================================================================
  //  Values shared by the whole program.
  //======================================================================
  static class GlobalVariables
  {
    public static string _Program_Version = "";
    public static MainWindow Fmain;

    //-------- set by RunConnectProcedure --------//
    public static string _program_data_path = "";
    public static string _default_log_path = "";

    //-------- folder of the launcher's files (IxlebexRemote.ini) --------//
    public static string _IxlebexRemote_file_path = UtilityVarie.getProgramDataPath() + "\\IxlebexRemote\\";

    //-------- no key is made: the SDK answers with its licence state --------//
    public static string licenseKey = "";
  }
}
