namespace EvdeNo.Common.FromBase
{
  /// <summary>
  /// The XML parameter file of the programs (general, process, calibration and motor parameters):
  /// an Xml profile whose Name is the full file path.
  /// </summary>
  public class PridanexXmlParameter : Xml
  {
    public PridanexXmlParameter()
    {
    }

    public PridanexXmlParameter(string fileName)
      : base(fileName)
    {
    }

    public PridanexXmlParameter(PridanexXmlParameter parameter)
      : base(parameter)
    {
    }

    public override object Clone()
    {
      return new PridanexXmlParameter(this);
    }
  }
}
