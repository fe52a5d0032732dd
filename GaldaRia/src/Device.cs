namespace GaldaRia
{
    public static class Device
    {
        /// <summary>
        /// Exact, case-sensitive model match; "TM-T88VI" does not match either name.
        /// </summary>
        public static bool IsBlacklisted(string model) => model == "TM-T88V" || model == "TM-T88IV";
    }
}
