/*
 * Carries the settings for starting a new model session through INewModelSessionSelection. The
 * load option is fixed when the object is built, while the optional file path, password, flags and
 * follow-up callback can be set afterwards.
 */
using System;
using Rennetor.ComAddIn.AddIn.DesktopHostHandling.SessionStartHandling;

namespace zalvitia
{
    public class NewModelSessionSelection : INewModelSessionSelection
    {
        readonly ModelLoadOption loadOption;

        public NewModelSessionSelection(ModelLoadOption modelLoadOption)
        {
            loadOption = modelLoadOption;
        }

        public ModelLoadOption LoadOption
        {
            get { return loadOption; }
        }

        public string OptionalMphFilePath { get; set; }
        public string OptionalMphPassword { get; set; }

        public bool? DirtyValueToSetBeforeStarting { get; set; }

        public bool SkipStartNewAnalysis { get; set; }

        public Action RunAfterFinish { get; set; }
    }
}
