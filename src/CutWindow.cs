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
    /// The pseudo interval's right blows are the externally triggered seismograms.
    /// </summary>
    internal enum TypeTrigger
    {
        DESTRO = TriggerOption.External
    }

    /// <summary>
    /// Which seismograms take a new sensor distance: the chosen one, those at its depth, or all.
    /// </summary>
    internal enum SensorDistanceOption
    {
        OnlyThis,
        OnlyCurrentDepth,
        AllSeismogram
    }

    /// <summary>
    /// Automatic rephasing cross-correlates the two traces; None keeps no delay.
    /// </summary>
    internal enum RephaseTypes
    {
        Automatic = 0,
        None = 1,
        Manual = 3
    };

    /// <summary>
    /// The seismogram filters, by the codes of Constants.FilterTypeOptions; codes 0 and 1 are
    /// run as the order-1 low pass and 6 is no filter.
    /// </summary>
    internal enum FilterTypes
    {
        Unused0,
        Unused1,
        DefaultVs,
        LowPassOrder2,
        BesselOrder4,
        ButterworthOrder4,
        Unused6
    }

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
