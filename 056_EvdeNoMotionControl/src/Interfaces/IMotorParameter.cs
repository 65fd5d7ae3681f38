/*
 * Contract for one motor's settings. Configured values are read and written as ints keyed by
 * EnMotorParameter, while actual values for EnMotorCommand codes are kept as strings. The set
 * loads from and saves to XML, and MotorParameterXmlName maps each parameter to its name.
 */
using System.Collections.Generic;
using EvdeNo.MotionControl.Enums;

namespace EvdeNo.MotionControl.Interfaces
{
    public interface IMotorParameter
    {
        int Id { get; }
        int Address { get; set; }

        int DriveStepAngle { get; set; }
        int MicroSteps { get; set; }
        int Gradient { get; set; }

        Dictionary<EnMotorParameter, string> MotorParameterXmlName { get; }

        Dictionary<EnMotorParameter, int> GetAllParameter();
        Dictionary<EnMotorCommand, string> GetAllActualParameter();

        int GetValue(EnMotorParameter parameter);
        void SetValue(EnMotorParameter parameter, int value);
        void SetActualValue(EnMotorCommand cmd, string value);
        void InitFromXML();
        void WriteToXML();
    }
}
