/*
 * Lists the kinds of value a parameter can hold. They range from plain text, integers, numbers and
 * yes/no flags, through measured quantities such as length, area and force, to units specific to
 * HVAC, electrical, piping and structural work. Each member has an explicit integer, so its number
 * stays fixed even if members are reordered, and values can be stored or compared as integers.
 */
namespace DordaVel.Revit.Enums
{
    public enum ParameterType
    {
        /// <summary>
        /// Zero is the default of any unassigned ParameterType field or array element, so an
        /// uninitialized value reads as Invalid rather than Text.
        /// </summary>
        Invalid = 0,
        Text = 1,
        Integer = 2,
        Number = 3,
        Length = 4,
        Area = 5,
        Volume = 6,
        Angle = 7,
        URL = 8,
        Material = 9,
        YesNo = 10,

        /// <summary>
        /// Structural force and moment kinds follow the general quantities, at 11 through 14.
        /// </summary>
        Force = 11,
        LinearForce = 12,
        AreaForce = 13,
        Moment = 14,

        NumberOfPoles = 15,
        FixtureUnit = 16,

        /// <summary>
        /// Values 17 to 19 are not physical units, unlike most members around them.
        /// </summary>
        FamilyType = 17,
        LoadClassification = 18,
        Image = 19,

        /// <summary>
        /// From here on, HVAC, electrical, piping and structural kinds are interleaved rather than
        /// grouped, so no single numeric range selects one discipline; for example, HVACRoughness
        /// is 39, while the earlier HVAC run ends at 32.
        /// </summary>
        MultilineText = 20,
        HVACDensity = 21,
        HVACEnergy = 22,
        HVACFriction = 23,
        HVACPower = 24,
        HVACPowerDensity = 25,
        HVACPressure = 26,
        HVACTemperature = 27,
        HVACVelocity = 28,
        HVACAirflow = 29,
        HVACDuctSize = 30,
        HVACCrossSection = 31,
        HVACHeatGain = 32,
        ElectricalCurrent = 33,
        ElectricalPotential = 34,
        ElectricalFrequency = 35,
        ElectricalIlluminance = 36,
        ElectricalLuminousFlux = 37,
        ElectricalPower = 38,
        HVACRoughness = 39,
        ElectricalApparentPower = 40,
        ElectricalPowerDensity = 41,
        PipingDensity = 42,
        PipingFlow = 43,
        PipingFriction = 44,
        PipingPressure = 45,
        PipingTemperature = 46,
        PipingVelocity = 47,
        PipingViscosity = 48,
        PipeSize = 49,
        PipingRoughness = 50,
        Stress = 51,
        UnitWeight = 52,
        ThermalExpansion = 53,
        LinearMoment = 54,
        ForcePerLength = 55,
        ForceLengthPerAngle = 56,
        LinearForcePerLength = 57,
        LinearForceLengthPerAngle = 58,
        AreaForcePerLength = 59,
        PipingVolume = 60,
        HVACViscosity = 61,
        HVACCoefficientOfHeatTransfer = 62,
        HVACAirflowDensity = 63,
        Slope = 64,
        HVACCoolingLoad = 65,
        HVACCoolingLoadDividedByArea = 66,
        HVACCoolingLoadDividedByVolume = 67,
        HVACHeatingLoad = 68,
        HVACHeatingLoadDividedByArea = 69,
        HVACHeatingLoadDividedByVolume = 70,
        HVACAirflowDividedByVolume = 71,
        HVACAirflowDividedByCoolingLoad = 72,
        HVACAreaDividedByCoolingLoad = 73,
        WireSize = 74,
        HVACSlope = 75,
        PipingSlope = 76,

        /// <summary>
        /// Values from 77 onward keep the mixed ordering, adding currency, lighting, reinforcement
        /// and structural analysis kinds.
        /// </summary>
        Currency = 77,
        ElectricalEfficacy = 78,
        ElectricalWattage = 79,
        ColorTemperature = 80,
        ElectricalLuminousIntensity = 81,
        ElectricalLuminance = 82,
        HVACAreaDividedByHeatingLoad = 83,
        HVACFactor = 84,
        ElectricalTemperature = 85,
        ElectricalCableTraySize = 86,
        ElectricalConduitSize = 87,
        ReinforcementVolume = 88,
        ReinforcementLength = 89,
        ElectricalDemandFactor = 90,
        HVACDuctInsulationThickness = 91,
        HVACDuctLiningThickness = 92,
        PipeInsulationThickness = 93,
        HVACThermalResistance = 94,
        HVACThermalMass = 95,
        Acceleration = 96,
        BarDiameter = 97,
        CrackWidth = 98,
        DisplacementDeflection = 99,
        Energy = 100,
        StructuralFrequency = 101,
        Mass = 102,
        MassPerUnitLength = 103,
        MomentOfInertia = 104,
        SurfaceArea = 105,
        Period = 106,
        Pulsation = 107,
        ReinforcementArea = 108,
        ReinforcementAreaPerUnitLength = 109,
        ReinforcementCover = 110,
        ReinforcementSpacing = 111,
        Rotation = 112,
        SectionArea = 113,
        SectionDimension = 114,
        SectionModulus = 115,
        SectionProperty = 116,
        StructuralVelocity = 117,
        WarpingConstant = 118,
        Weight = 119,
        WeightPerUnitLength = 120,
        HVACThermalConductivity = 121,
        HVACSpecificHeat = 122,
        HVACSpecificHeatOfVaporization = 123,
        HVACPermeability = 124,
        ElectricalResistivity = 125,
        MassDensity = 126,
        MassPerUnitArea = 127,
        PipeDimension = 128,
        PipeMass = 129,
        PipeMassPerUnitLength = 130,
        /// <summary>
        /// Temperature differences have their own kind per discipline, separate from the absolute
        /// temperature kinds 27, 46 and 85.
        /// </summary>
        HVACTemperatureDifference = 131,
        PipingTemperatureDifference = 132,
        /// <summary>
        /// The values run from 0 to 133 with no gaps, so any integer in that range casts to a named
        /// member and any integer outside it does not.
        /// </summary>
        ElectricalTemperatureDifference = 133,
    }
}
