using System;

namespace MCEAddin
{
    /// <summary>
    /// A line-up as listed in SetupWizardForm's combo box, which shows the description.
    /// </summary>
    public class LineupChoice
    {
        public string Description;
        public string Id;

        public override string ToString()
        {
            return Description;
        }
    }
}
