namespace Sdmt
{
    /// <summary>
    /// Unused entries hold the positions so Manual, Auto and VpDefault keep values 2, 4 and 5.
    /// </summary>
    internal enum CutWindowTypes
    { Unused0, Unused1, Manual, Unused3, Auto, VpDefault };


    internal enum TriggerOption
    {
        Automatic,
        External,
        Immediate
    }

    /// <summary>
    /// Only 0 and 3 are defined; other stored values do not map to a name.
    /// </summary>
    internal enum RephaseTypes
    {
        Automatic = 0,
        Manual = 3
    };

    public enum MessageBoxType
    {
        Info,
        Warning,
        Error
    }

    internal enum AxisType
    {
        Categorical, Linear, Logarithmic
    }

    internal enum LineStyles
    {
        Solid,
        Dashed
    }

    internal enum GraphDataSource
    {
        Dmt,
        Vs,
        Vp,
        Incl,
        Diss,
        LoadCycle,
        G0MKd,
    };

    /// <summary>Condition to display a graph.</summary>
    internal enum GraphConditions
    {
        HasDmt,
        HasC,
        NotHasC,
        HasSeismic,
        HasVs,
        HasVp,
        HasPhiPs,
        HasPhiAx,
        HasPhiPk,
        HasThrust,
        NotHasThrust,
        ShowSigma,
        HasVsPi,
        HasVpPi,
        HasVpTi
    };

    /// <summary>
    /// Page-level counterpart of GraphConditions with its own numbering, so values are not
    /// interchangeable between the two enums.
    /// </summary>
    internal enum GraphPageConditions
    {
        HasDmt,
        NotHasDmt,
        HasC,
        NotHasC,
        HasThrust,
        NotHasThrust,
        HasVs,
        NotHasVs,
        HasVp,
        ShowVsDMT,
        IsClay,
        IsSand,
        IsSandAndClay,
        IsClayNotSand,
        IsSandNotClay,
        DmtMainQd,
        DmtMainNotQd,
        DmtMainOther,
        SinglePlot,
        PagePlot,
        HasVsPi,
        HasVpPi,
        HasVpTi
    }
}
