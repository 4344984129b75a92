using System;

namespace USRegions
{
    //Defined and described on page 90 of US Regions module 
    public enum RegionSpatialFormatEnum : Int32
    {
        None = 0,
        /// <summary>
        /// Members after None are numbered implicitly, so TwoD is 1 and Graphics is 5; inserting or
        /// reordering members shifts every later value.
        /// </summary>
        TwoD,
        MMode,
        Spectral,
        WaveForm,
        Graphics
    }

    //Defined and described on page 91 of US Regions module page 
    public enum RegionDataTypeEnum : Int32
    {
        None = 0,
        /// <summary>
        /// Tissue is 1 and OtherPhysiologicalInput is 18; new members belong at the end so existing
        /// numbers keep their meaning.
        /// </summary>
        Tissue,
        ColorFlow,
        PWSpectralDoppler,
        CWSpectralDoppler,
        DopplerMeanTrace,
        DopplerModeTrace,
        DopplerMaxTrace,
        VolumeTrace,
        dVolume_dtTrace,
        ECGTrace,
        PulseTrace,
        PhonocardiogramTrace,
        Graybar,
        Colorbar,
        IntegratedBackscatter,
        AreaTrace,
        dArea_dt,
        OtherPhysiologicalInput
    }

    //Defined and described on page 108 of US Regions module 
    public enum PhysicalUnitDirections : Int32
    {
        None = 0,
        /// <summary>
        /// Percent is 1 and degrees is 12, in declaration order.
        /// </summary>
        Percent,
        dB,
        cm,             //distance
        seconds,        //time
        hertz_seconds_1_,    //per time
        dB_seconds,
        cm_sec,
        cm2,
        cm2_sec,
        cm3,
        cm3_sec,
        degrees
    }
}
