namespace DalreMex
{
    /// <summary>
    /// Section numbers of ModelStatus.Section: 0 is the initial model, 100 the finished (post-treatment) setup.
    /// </summary>
    public static class ModelSection
    {
        /// <summary>
        /// Brackets are bonded, with their jigs, on the initial model.
        /// </summary>
        public const int Bracketing = 0;

        /// <summary>
        /// The end of the section range; sections between 0 and 100 lie between the initial and
        /// finished setups.
        /// </summary>
        public const int Finishing = 100;
    }

    public static class Section
    {
        /// <summary>
        /// An alias, so both names always hold the same value.
        /// </summary>
        public const int Finishing = ModelSection.Finishing;
    }
}
