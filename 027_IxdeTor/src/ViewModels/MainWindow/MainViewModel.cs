/*
 * View model for a main window that holds the image currently on display and the list of
 * selectable cameras. Images arrive as byte arrays through CallbackNewImgEvent, are decoded into
 * Imgsource and passed on through NewReceivedImageEvent. They can also be loaded from a file,
 * reset to a bundled logo or saved as PNG. Picking a camera through SelectedCam asks
 * ServerComService to switch cameras, while CallbackNewCamEvent only mirrors a switch reported
 * from outside. Each change is announced through RaisePropertyChanged so bound views refresh.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IxdeTor.Communication;
using IxdeTor.Communication.Wcf;
using IxdeTor.Services;
using LannoLix.Constants;
using LannoLix.Services;
using LannoLix.ViewModels;

namespace IxdeTor.ViewModels.MainWindow
{
  /// <summary>
  /// Carries the decoded image to subscribers of NewReceivedImageEvent.
  /// </summary>
  public class NewReceivedImageEventArgs : EventArgs
  {
    public readonly ImageSource Source;

    public NewReceivedImageEventArgs(ImageSource source)
    {
      Source = source;
    }
  }

  public class MainViewModel : BaseViewModel
  {
    public delegate void NewImageHandler(object sender, NewReceivedImageEventArgs e);

    private ImageSource _imgsource;

    // Observable Collections
    private ObservableCollection<DictionaryEntry> _camSelectList;

    private DictionaryEntry _selectedCam;

    public event NewImageHandler NewReceivedImageEvent;

    private void CreateCamSelectionList()
    {
      // Four entries, each pairing a localized display string as Key with an AppConstants.Cameras
      // value as Value; SelectedCam and IsRpcCamera cast Value back to the enum, and
      // CallbackNewCamEvent casts it to int.
      _camSelectList = new ObservableCollection<DictionaryEntry>
                       {
                        new DictionaryEntry(StringResolverService.Instance.GetString("IDD_CAMERA_TOP"), AppConstants.Cameras.TopCam),
                        new DictionaryEntry(StringResolverService.Instance.GetString("IDD_CAMERA_BOT"), AppConstants.Cameras.BotCam),
                        new DictionaryEntry(StringResolverService.Instance.GetString("IDD_CAMERA_RPC"), AppConstants.Cameras.RpcCam),
                        new DictionaryEntry(StringResolverService.Instance.GetString("IDD_CAMERA_BV"), AppConstants.Cameras.BvModul)
                       };
    }

    public ImageSource Imgsource
    {
      get
      {
        return _imgsource;
      }
      set
      {
        _imgsource = value;
        RaisePropertyChanged("Imgsource");
      }
    }

    public ObservableCollection<DictionaryEntry> CamSelectList
    {
      get
      {
        // The list is built lazily on first read, so CallbackNewCamEvent can search it even if no
        // view has bound to it yet.
        if (_camSelectList == null)
          CreateCamSelectionList();

        return _camSelectList;
      }
      set
      {
        _camSelectList = value;
        RaisePropertyChanged("CamSelectList");
      }
    }

    public DictionaryEntry SelectedCam
    {
      get
      {
        return _selectedCam;
      }
      set
      {
        _selectedCam = value;

        // A default DictionaryEntry has a null Value, so the cast throws; the error is logged and
        // both change notifications are still raised.
        try
        {
          ServerComService.Instance.ActivateCamByIndex((AppConstants.Cameras)_selectedCam.Value);
        }
        catch (Exception err)
        {
          LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, err);
        }

        RaisePropertyChanged("IsRpcCamera");
        RaisePropertyChanged("SelectedCam");
      }
    }

    public bool IsRpcCamera
    {
      get
      {
        // Nothing selected yet means a default entry with a null Value, which counts as not the
        // RPC camera.
        if (_selectedCam.Value == null)
          return false;

        try
        {
          if ((AppConstants.Cameras)_selectedCam.Value == AppConstants.Cameras.RpcCam)
            return true;
        }
        catch (Exception err)
        {
          LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, err);
        }

        return false;
      }
    }

    public void SetImage(string file)
    {
      var bitmap = GetBitmap(file);
      var image = new System.Windows.Controls.Image { Source = bitmap };

      Imgsource = image.Source;
    }

    /// <summary>
    ///   Read image from file
    /// </summary>
    /// <param name="file">Image file</param>
    /// <returns>BitmapFrame</returns>
    private BitmapFrame GetBitmap(string file)
    {
      // OnLoad decodes the whole file now, and only the first frame is used.
      var decoder = BitmapDecoder.Create(new Uri(file), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
      return decoder.Frames[0];
    }

    public void SetDefaultImage()
    {
      // Set the bitmap image as the source for the image control.
      Imgsource = new BitmapImage(new Uri("./Resources/Images/logo.png", UriKind.Relative));
    }

    public void SaveImageToFile(string filePath)
    {
      using (var fs = new FileStream(filePath, FileMode.Create))
      {
        BitmapEncoder encoder = new PngBitmapEncoder();
        // The cast requires Imgsource to hold a BitmapSource; FileMode.Create overwrites any
        // existing file at filePath.
        encoder.Frames.Add(BitmapFrame.Create((BitmapSource)Imgsource));
        encoder.Save(fs);
      }
    }

    public void SetNewImageByArray(byte[] array)
    {
      try
      {
        var bm = new BitmapImage();
        bm.BeginInit();
        bm.StreamSource = new MemoryStream(array);
        // A decode failure here is caught and logged, leaving Imgsource unchanged and raising no
        // event.
        bm.EndInit();

        Imgsource = bm;

        // Subscribers are notified only after Imgsource already holds the new bitmap.
        if (NewReceivedImageEvent != null)
        {
          NewReceivedImageEvent(this, new NewReceivedImageEventArgs(bm));
        }
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
      }
    }

    #region Event listeners
    public void CallbackNewImgEvent(object sender, NewImageEventArgs e)
    {
      SetNewImageByArray(e.Buffer);
    }

    public void CallbackNewCamEvent(object sender, CamSwitchEventArgs e)
    {
      try
      {
        foreach (var item in CamSelectList)
        {
          // If no entry matches e.Cam, the current selection stays as it is.
          if ((int)item.Value == e.Cam)
          {
            // Sets the field rather than SelectedCam so that a switch reported by the server is
            // not sent back to it as a new activation request.
            _selectedCam = item;
            RaisePropertyChanged("SelectedCam");
            RaisePropertyChanged("IsRpcCamera");
            break;
          }
        }
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
      }
    }
    #endregion Event listeners
  }
}
