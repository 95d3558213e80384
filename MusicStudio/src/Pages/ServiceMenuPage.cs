/*
 * Builds a wizard page listing service actions: once the page has been entered it fills
 * ServiceMenuPanel with fixed service buttons plus buttons for pending update, upgrade and
 * cross-offer in-app messages. Fixed entries are handled by ServiceMenuButton_OnClick, and message
 * entries by ServiceInAppMessageButton_OnClick, which also updates the shared AppInfo message
 * counter and set. OnEnter disables the global service button and OnLeave enables it again. Either
 * click handler can shut down the application, depending on the result the internet helper
 * returns.
 */
using MusicStudio.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MusicStudio.Pages
{
  /// <summary>
  /// Interaction logic for ServiceMenuPage.xaml
  /// </summary>
  public partial class ServiceMenuPage : Classes.WizardPage
  {
#pragma warning disable 0067
    private readonly static Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();


    #region construction

    public ServiceMenuPage()
      : base()
    {
      InitializeComponent();

      this.HelpTopic = MusicStudio.Constants.HelpTopic_ServiceMenuPage;

      this.PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Editor.ServiceMenuPage.Title", "Service Menu");

      // The "as" cast hands the method null if the resource is missing or is not an ImageSource.
      AppInfo.MainWindow.setFunctionBackground(Application.Current.Resources["MusicStudio.ServiceBackground"] as ImageSource, false);
    }

    ~ServiceMenuPage()
    {
    }

    #endregion

    #region methods
    
    /// <summary>
    /// Buttons are added in a fixed order: Marketplace, then either the Update message or a plain
    /// check-update entry, then More downloads, Get more software and Support, and finally the
    /// remaining non-update messages in the order the manager reported them.
    /// </summary>
    private void OnInitSerciveMenu()
    {
      // These two lists run in parallel: position k holds a message's type and its index in the
      // manager's message list.
      List<Ash_Inet.Ash_Inet2.InAppMessageType> inAppMessageTypes = new List<Ash_Inet.Ash_Inet2.InAppMessageType>();
      List<int> inAppMessageIndices = new List<int>();
      try
      {
        // Messages are scanned only if at least one of the three channels is enabled; otherwise
        // both lists stay empty and the menu shows only the fixed buttons, including check-update.
        if (Ash_Inet.AshInetManager.ChannelsGetEnabled("-updates-") ||
            Ash_Inet.AshInetManager.ChannelsGetEnabled("-upgrades-") ||
            Ash_Inet.AshInetManager.ChannelsGetEnabled("-cross-"))
        {
          int nCount = Ash_Inet.AshInetManager.GetInAppMessageCount();
          for (int i = 0; i < nCount; i++)
          {
            Ash_Inet.Ash_Inet2.InAppMessageType messageType = Ash_Inet.AshInetManager.GetInAppMessageType(i);
            if (messageType == Ash_Inet.Ash_Inet2.InAppMessageType.Update ||
                messageType == Ash_Inet.Ash_Inet2.InAppMessageType.Upgrade ||
                messageType == Ash_Inet.Ash_Inet2.InAppMessageType.CrossOffer)
            {
              inAppMessageTypes.Add(messageType);
              inAppMessageIndices.Add(i);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // A failure is logged, and messages collected before the exception are still shown.
        log.Exception(ex);
      }

      int nFunctionMenuID = -1;
      string sFunctionMsg = string.Empty;
      ServiceMenuPageButton oButton = null;

      // 22 Marketplace
      nFunctionMenuID = 22;
      sFunctionMsg = Classes.AshInetHelper.GetMenuItemText(nFunctionMenuID);
      oButton = new ServiceMenuPageButton(nFunctionMenuID, sFunctionMsg, "", GetIconForMenuID(nFunctionMenuID), ServiceMenuButton_OnClick);
      this.ServiceMenuPanel.Children.Add(oButton);
      // Fixed menu entries never show a news badge.
      oButton.SetNewsCountCollapsed();

      // update / upgrade / cross
      if (inAppMessageTypes.Contains(Ash_Inet.Ash_Inet2.InAppMessageType.Update))
      {
        // IndexOf picks the first Update, so only one Update message is shown; e.g. types
        // [Upgrade, Update, Update] with indices [0, 2, 5] give nIndex 1 and message index 2.
        int nIndex = inAppMessageTypes.IndexOf(Ash_Inet.Ash_Inet2.InAppMessageType.Update);
        oButton = this.GetInAppServiceItem(inAppMessageIndices[nIndex], Ash_Inet.Ash_Inet2.InAppMessageType.Update);
        if (oButton != null)
          this.ServiceMenuPanel.Children.Add(oButton);
      }
      else
      {
        // check update
        nFunctionMenuID = 11;
        sFunctionMsg = Classes.AshInetHelper.GetMenuItemText(nFunctionMenuID);
        oButton = new ServiceMenuPageButton(nFunctionMenuID, sFunctionMsg, "", GetIconForMenuID(nFunctionMenuID), ServiceMenuButton_OnClick);
        this.ServiceMenuPanel.Children.Add(oButton);
        oButton.SetNewsCountCollapsed();
      }

      // 21 More downloads
      nFunctionMenuID = (int)Ash_Inet.Ash_Inet2.AinetMenuID.MoreDownloads;
      sFunctionMsg = Classes.AshInetHelper.GetMenuItemText(nFunctionMenuID);
      oButton = new ServiceMenuPageButton(nFunctionMenuID, sFunctionMsg, "", GetIconForMenuID(nFunctionMenuID), ServiceMenuButton_OnClick);
      this.ServiceMenuPanel.Children.Add(oButton);
      oButton.SetNewsCountCollapsed();

      // 2 Get more software
      nFunctionMenuID = 2;
      sFunctionMsg = Classes.AshInetHelper.GetMenuItemText(nFunctionMenuID);
      oButton = new ServiceMenuPageButton(nFunctionMenuID, sFunctionMsg, "", GetIconForMenuID(nFunctionMenuID), ServiceMenuButton_OnClick);
      this.ServiceMenuPanel.Children.Add(oButton);
      oButton.SetNewsCountCollapsed();

      // 9 Support
      nFunctionMenuID = 9;
      sFunctionMsg = Classes.AshInetHelper.GetMenuItemText(nFunctionMenuID);
      oButton = new ServiceMenuPageButton(nFunctionMenuID, sFunctionMsg, "", GetIconForMenuID(nFunctionMenuID), ServiceMenuButton_OnClick);
      this.ServiceMenuPanel.Children.Add(oButton);
      oButton.SetNewsCountCollapsed();

      // Update entries are skipped here because one was already placed near the top; null buttons
      // for empty or failing messages are left out.
      for (int i = 0; i < inAppMessageTypes.Count; i++)
      {
        if (inAppMessageTypes[i] == Ash_Inet.Ash_Inet2.InAppMessageType.Update)
          continue;
        oButton = this.GetInAppServiceItem(inAppMessageIndices[i], inAppMessageTypes[i]);
        if (oButton != null)
          this.ServiceMenuPanel.Children.Add(oButton);
      }
    }

    /// <summary>
    /// Returns null when the message text or name is empty or reading them throws. A null string
    /// fails on .Length and lands in the catch. The badge stays visible only while
    /// AppInfo.InAppMessages still contains the type.
    /// </summary>
    private ServiceMenuPageButton GetInAppServiceItem(int nIndex, Ash_Inet.Ash_Inet2.InAppMessageType type)
    {
      ServiceMenuPageButton oButton = null;
      try
      {
        string content = Ash_Inet.AshInetManager.GetInAppMessageText(nIndex);
        string title = Ash_Inet.AshInetManager.GetInAppMessageName(nIndex);
        if (content.Length > 0 && title.Length > 0)
        {
          oButton = new ServiceMenuPageButton((int)type, nIndex, content, title, this.GetIconForInAppMessage(type), ServiceInAppMessageButton_OnClick);
          if (!AppInfo.InAppMessages.Contains(type))
            oButton.SetNewsCountCollapsed();
        }
      }
      catch (Exception ex)
      {
        log.Exception(ex);
        oButton = null;
      }
      return oButton;
    }

    /// <summary>
    /// Unknown IDs get no resource key and so no icon; the direct cast throws if a resource exists
    /// but is not an ImageSource.
    /// </summary>
    private ImageSource GetIconForMenuID(int id)
    {
      string sKey = null;
      if (id == 22)
        sKey = "MusicStudio.ServiceMenu.Icon.Marketplace";
      else if (id == (int)Ash_Inet.Ash_Inet2.AinetMenuID.MoreDownloads)
        sKey = "MusicStudio.ServiceMenu.Icon.MoreDownloads";
      else if (id == 11)
        sKey = "MusicStudio.ServiceMenu.Icon.CheckUpdate";
      else if (id == 2)
        sKey = "MusicStudio.ServiceMenu.Icon.InetBuy";
      else if (id == 9)
        sKey = "MusicStudio.ServiceMenu.Icon.PelmerelSupport";

      if (sKey != null && sKey.Length > 0)
        return (ImageSource)Application.Current.Resources[sKey];
      return null;
    }

    /// <summary>
    /// The three checks cannot overlap, so at most one key is chosen; other types get a null icon.
    /// </summary>
    private ImageSource GetIconForInAppMessage(Ash_Inet.Ash_Inet2.InAppMessageType type)
    {
      string sKey = null;
      if (type == Ash_Inet.Ash_Inet2.InAppMessageType.Update)
        sKey = "MusicStudio.ServiceMenu.Icon.Update";
      if (type == Ash_Inet.Ash_Inet2.InAppMessageType.Upgrade)
        sKey = "MusicStudio.ServiceMenu.Icon.Upgrade";
      if (type == Ash_Inet.Ash_Inet2.InAppMessageType.CrossOffer)
        sKey = "MusicStudio.ServiceMenu.Icon.Crossoffer";

      if (sKey != null && sKey.Length > 0)
        return (ImageSource)Application.Current.Resources[sKey];
      return null;
    }

    #endregion


    #region event handling

    private void ServiceMenuButton_OnClick(object sender, RoutedEventArgs e)
    {
      // The sender must be a ServiceMenuPageButton; the cast throws otherwise.
      Ash_Inet.Ash_Inet2.AinetMenuID id = (Ash_Inet.Ash_Inet2.AinetMenuID)((ServiceMenuPageButton)(sender as FrameworkElement)).AinetMenuID;
      if (id == Ash_Inet.Ash_Inet2.AinetMenuID.MoreDownloads)
      {
        // More downloads opens a web target in the browser instead of executing the menu ID.
        Ash_Inet.AshInetManager.OpenWebTargetInBrowser2("moredownloads", "x-pos=service_menu");
      }
      else
      {
        Ash_Inet.Ash_Inet2.AinetResult result = Classes.AshInetHelper.ExecuteAshInetMenuID(id);
        // Only AINET_RESULT_SHUTDOWN_APP ends the application; any other result leaves the page as
        // it is.
        if (result == Ash_Inet.Ash_Inet2.AinetResult.AINET_RESULT_SHUTDOWN_APP)
        {
          Application.Current.Shutdown();
          return;
        }
      }
    }

    private void ServiceInAppMessageButton_OnClick(object sender, RoutedEventArgs e)
    {
      // The badge, counter and type set are updated before the message runs, so a rebuilt menu
      // shows this type without a badge. Every click decrements the counter.
      ServiceMenuPageButton button = (ServiceMenuPageButton)(sender as FrameworkElement);
      button.SetNewsCountCollapsed();
      AppInfo.InAppMessageCount--;
      AppInfo.InAppMessages.Remove((Ash_Inet.Ash_Inet2.InAppMessageType)button.InAppMessageType);

      Ash_Inet.Ash_Inet2.AinetResult result = Classes.AshInetHelper.ExecuteAshInetInAppMessageIndex(button.IndexOfMessage);
      // Unlike fixed entries, NeedsRestart also shuts the application down.
      if (result == Ash_Inet.Ash_Inet2.AinetResult.AINET_RESULT_SHUTDOWN_APP || result == Ash_Inet.Ash_Inet2.AinetResult.NeedsRestart)
        Application.Current.Shutdown();
    }

    #endregion

    #region WizardPage overrides

    public override void OnEnter(bool nextPage)
    {
      base.OnEnter(nextPage);
      this.GoBackToMainPageWithoutWarning = true;
      // Kept disabled while this page is shown; OnLeave re-enables it.
      AppInfo.IsServiceButtonEnabled = false;
    }
    public override void OnEntered(bool nextPage)
    {
      base.OnEntered(nextPage);
      // The buttons are built here rather than in the constructor, so message state is read again
      // on each entry, after base.OnEntered has run.
      this.OnInitSerciveMenu();
    }

    public override bool CanLeavePage(bool nextPage)
    {

      return base.CanLeavePage(nextPage);
    }

    public override void OnLeave(bool nextPage)
    {
      base.OnLeave(nextPage);
      AppInfo.IsServiceButtonEnabled = true;
    }

    #endregion
  }
}
