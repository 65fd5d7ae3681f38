/*
 * Bootstraps a Windows Forms application around one main form type. The static instance is built
 * on first use: it hooks the process and UI-thread exception events and assembly resolution, and
 * enables visual styles. Run can show a splash form on its own background thread and waits, while
 * still pumping messages, until that splash has loaded. It then runs the main form, whose Load
 * handler brings it to the front and closes the splash on the splash's own thread.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DorviTro.Core.Diagnostics;

namespace DorviTro.Core.Windows.Forms
{
  public class Program<TMainForm> where TMainForm : Form, new()
  {
    #region Fields

    private bool programRun;
    private Form splashScreen;
    /// <summary>
    /// A static initializer, so first use of this closed generic type builds the single instance
    /// and wires the handlers before Run can create any form.
    /// </summary>
    private static Program<TMainForm> instance = new Program<TMainForm>();

    #endregion

    #region Properties

    public bool ProgramRun
    {
      get { return programRun; }
      set { programRun = value; }
    }

    #endregion

    private Program()
    {
      AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

      Application.ThreadException += Application_ThreadException;

      // Visual styles should be enabled after setting the error handlers
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      Application.DoEvents();
    }

    private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      // Returning null leaves a failed assembly load failing, as it would without this handler.
      return null;
    }

    private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
      // An exception on the UI thread is logged and shown in a box, and the message loop goes on.
      Trace.Write(e.Exception);
      MessageBox.Show(e.Exception.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
    }

    private void CurrentDomain_ProcessExit(object sender, EventArgs e)
    {
    }

    public static Program<TMainForm> Instance
    {
      get { return instance; }
    }

    public void Run()
    {
      this.Run(new SplashForm());
    }

    /// <summary>
    /// Main Program Entry Point
    /// </summary>
    public void Run(Form splashScreen)
    {
      if (splashScreen != null)
      {
        this.splashScreen = splashScreen;

        // Set from the splash thread when the splash's Load runs. The main thread polls every 10
        // ms and pumps its own messages in between.
        AutoResetEvent loaded = new AutoResetEvent(false);
        // ShowDialog runs its own message loop on this thread, so the splash belongs to it. Being
        // a background thread, it does not keep the process alive.
        new Thread(delegate ()
        {
          splashScreen.Load += (sender, e) =>
          {
            loaded.Set();
          };

          splashScreen.ShowDialog();
        })
        { IsBackground = true }.Start();
        while (!loaded.WaitOne(10, false))
        {
          Application.DoEvents();
        }
      }

      Trace.WriteInfo("Starting...");
      Application.DoEvents();

      {
        TMainForm main_form = new TMainForm();

        main_form.Load += new EventHandler(main_form_Load);

        // Run Main form first, so it will become owner of thread
        Application.Run(main_form);
      }
    }

    private void main_form_Load(object sender, EventArgs e)
    {
      var mainForm = sender as TMainForm;
      // Removing a new delegate instance works because delegates compare by target and method. As
      // a result, the handler runs once only.
      mainForm.Load -= new EventHandler(main_form_Load);

      mainForm.BringToFront();
      mainForm.Activate();

      if (splashScreen != null)
      {
        // The splash belongs to another thread, so Close is queued onto that thread with
        // BeginInvoke. Closing it ends ShowDialog and lets that thread finish.
        splashScreen.BeginInvoke(new CrossAppDomainDelegate(splashScreen.Close));
        splashScreen = null;
      }
    }
  }
}
