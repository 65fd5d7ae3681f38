using System.Reflection;
using LannoLix.Assembly.Info;
using LannoLix.Services;
using LannoLix.ViewModels;

namespace IxdeTor.ViewModels.AboutDlg
{
  public class AboutViewModel : BaseViewModel
  {
    #region constructor

    public AboutViewModel()
    {

    }

    #endregion

    #region getter sny setter

    public string AssemblyCopyright
    {
      get
      {
        return AssemblyInfoExtractor.AssemblyCopyright(Assembly.GetExecutingAssembly());
      }
    }

    public string AssemblyProduct
    {
      get
      {
        // Produces "label value", with the two parts joined by a single space.
        return string.Format("{0} {1}", StringResolverService.Instance.GetString("IDD_LABEL_PRODUCT"),
          AssemblyInfoExtractor.AssemblyProduct(Assembly.GetExecutingAssembly()));
      }
    }

    public string AssemblyVersion
    {
      get
      {
        return string.Format("{0} {1}", StringResolverService.Instance.GetString("IDD_LABEL_VERSION"),
          AssemblyInfoExtractor.AssemblyVersion(Assembly.GetExecutingAssembly()));
      }
    }

    public string AssemblyDescription
    {
      get
      {
        return AssemblyInfoExtractor.AssemblyDescription(Assembly.GetExecutingAssembly());
      }
    }

    public string AssemblyCompany
    {
      get
      {
        return string.Format("{0} {1}", StringResolverService.Instance.GetString("IDD_LABEL_COMPANY"), AssemblyInfoExtractor.AssemblyCompany(Assembly.GetExecutingAssembly()));
      }
    }

    #endregion

  }
}
