/*
 * Implements the configuration and storage interfaces with empty bodies, so Load and Save never
 * touch the parameter collection.
 */
using DorviTro.Core.Parameters;
using DorviTro.Core.Utils;
using System.Xml;

namespace DorviTro.Core.Windows.Forms
{
  public class ApplicationSettings : IConfigurable, IStorable
  {
    private ParameterCollection parameters = new ParameterCollection();

    public void Load(XmlNode node) { }

    public void Load(CfgNode node) { }

    public void Save(CfgNode node) { }
  }
}
