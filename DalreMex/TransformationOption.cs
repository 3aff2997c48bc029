/*
 * Enums naming the two transform kinds and the tooth and wire moves that can be applied.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace DalreMex
{
    public enum TransformType
    {
        Translate,
        Rotate
    }

    public enum TransformationOption
    {
        Intrude,
        Extrude,
        Mesial,
        Distal,
        RotateLeft,
        RotateRight,
        CrownTipLeft,
        CrownTipRight,
        TorqueUp,
        TorqueDown,
        In,
        Out,
        WireToothDistal,
        WireToothMesial,
        WireTorquePlus,
        WireTorqueMinus,
        WireBracketDistal,
        WireBracketMesial,
        /// <summary>
        /// These four aliases share values with Mesial, Distal, Extrude and Intrude, so they
        /// compare equal to those members.
        /// </summary>
        UP = Mesial,
        DOWN = Distal,
        LEFT = Extrude,
        RIGHT = Intrude
    }
}
