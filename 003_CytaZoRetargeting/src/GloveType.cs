namespace CytaZo.Retargeting
{
    /// <summary>
    /// Glove revision a rig is retargeted for. UNKNOWN is the default and never overrides another
    /// hand's value; the others are keys of ExportRetargetHelper.RevisionNameLookup.
    /// </summary>
    public enum GloveType
    {
        UNKNOWN,
        REALITY,
        STUDIO,
        FIDELITY
    }
}
