/*
 * A test driver contract: a raw call taking a string array and returning a string, plus opening,
 * saving and closing files, and left clicks.
 */
namespace Rennetor.ComAddIn.AddIn.Test
{
    public interface ITestRunner
    {
        string ExecuteTestCall(string[] arguments);
        void closeCadFile( string cadFile );
        void leftClick ( int x, int y );
        void leftClick ( System.Drawing.Point point );
        void newRennetorModel();
        bool openCadFile( string cadFile );
        void openRennetorModel();
        void openMph( string mphFilePath );
        bool saveCadFile( string cadFile );
        void saveMph( string mphFilePath );
    }
}
