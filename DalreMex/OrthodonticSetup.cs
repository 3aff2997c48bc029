using System.Collections.Generic;

namespace DalreMex
{
    /// <summary>
    /// The body of POST api/tooth/OrthodonticSetup (MainViewModel.SaveWires): the setups saved for a case.
    /// </summary>
    public class OrthodonticSetupViewModel
    {
        public List<OrthodonticSetup> OrthodonticSetups { get; set; }
    }

    public class OrthodonticSetup
    {
        public string FileType { get; set; }
        public int CaseId { get; set; }
        public string MaxillaMandible { get; set; }
        /// <summary>
        /// Declared as object, so any value can be assigned; its shape is up to whoever fills it.
        /// </summary>
        public object Variables { get; set; }
        public string Name { get; set; }
    }
}
