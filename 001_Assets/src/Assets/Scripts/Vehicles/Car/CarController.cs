/*
 * Internal enums for a car's driven wheels and its speed unit.
 */
using UnityEngine;

namespace UnityStandardAssets.Vehicles.Car
{
    internal enum CarDriveType {
        FrontWheelDrive,
        RearWheelDrive,
        FourWheelDrive
    }

    internal enum SpeedType {
        MPH,
        KPH
    }
}
