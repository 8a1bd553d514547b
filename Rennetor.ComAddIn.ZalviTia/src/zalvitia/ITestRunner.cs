using System;
using System.Drawing;

namespace zalvitia
{
    /// <summary>
    /// The Rennetor methods work on the simulation model, while the Mph methods take a file path.
    /// </summary>
    interface ITestRunner
    {
        String ExecuteTestCall(String[] arguments);

        void leftClick(Int32 x, Int32 y);

        void leftClick(Point point);

        void closeCadFile(String cadFile);

        /// <summary>
        /// The bool results of the open and save methods report the outcome. The close method
        /// returns nothing.
        /// </summary>
        bool openCadFile(String cadFile);

        bool saveCadFile(String cadFile);

        void newRennetorModel();

        void openRennetorModel();

        void openMph(String mphFilePath);

        void saveMph(String mphFilePath);

    }
}
