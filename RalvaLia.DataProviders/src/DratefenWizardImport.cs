/*
 * Shows a wizard page that lists Dratefen watchlists and non-paper accounts holding positions, and
 * fills a symbol list from the one the user double-clicks. Loading or showing the control calls
 * GetWatchlists, which sends a single asynchronous request with an empty id. receiveWatchLists
 * then fills the left list on the UI thread. Double-clicking an account copies its position
 * symbols at once, while double-clicking a watchlist sends a second request by id that
 * receiveWatchListGetResponse resolves by name. Symbols and WatchListName expose the outcome, and
 * Initialize resets everything so the next showing downloads again.
 */
namespace RalvaLia.DataProviders
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Forms;

  [ToolboxItem(false)]
  public partial class DratefenWizardImport : UserControl
  {
    private string _selectedWatchlist;
    /// <summary>
    /// Stops a second download when Load and VisibleChanged both fire before the first reply; only
    /// receiveWatchLists or Initialize clear it.
    /// </summary>
    private bool _requestInFlight;
    private List<string> _symbols = new List<string>();

    public DratefenWizardImport()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Returns the live list, so callers see every later Clear and Add made by this control.
    /// </summary>
    public List<string> Symbols
    {
      get { return _symbols; }
    }

    public string WatchListName
    {
      get { return _selectedWatchlist; }
    }

    internal void Initialize()
    {
      lwSymbols.Clear();
      lwFidoWatch.Clear();
      _symbols.Clear();
      _requestInFlight = false;
    }

    private void lwFidoWatch_DoubleClick(object sender, EventArgs e)
    {
      UseWaitCursor = true;
      StatusLabel.Text = "Retrieving Watchlist symbols from Dratefen...";

      // Stays empty for account items, so no request is sent and the else branch restores the
      // cursor.
      string id = "";

      // Should only be 1 item selected
      foreach (ListViewItem item in lwFidoWatch.SelectedItems)
      {
        _selectedWatchlist = item.Text;
        if (item.Tag is DratefenWatchList)
        {
          id = (item.Tag as DratefenWatchList).ID;
        }
        if (item.Tag is Account)
        {
          lwSymbols.Clear();
          _symbols.Clear();
          foreach (AccountPosition ap in (item.Tag as Account).Positions)
          {
            lwSymbols.Items.Add(ap.Symbol);
            _symbols.Add(ap.Symbol);
            StatusLabel.Text = "";
            UseWaitCursor = false;
          }
        }
      }

      if (id != "")
      {
        OLTXWatchListGetRequest wlGet = new OLTXWatchListGetRequest(id);
        wlGet.RunAsynchronously(receiveWatchListGetResponse);
      }
      else
        UseWaitCursor = false;
    }

    private void receiveWatchListGetResponse(OLTXRequest request, bool success)
    {
      OLTXWatchListGetRequest wlGet = (OLTXWatchListGetRequest)request;
      // Invoke runs the update on the control's UI thread, whatever thread delivered the callback.
      this.Invoke(new Action(() =>
      {
        lwSymbols.Clear();
        _symbols.Clear();
        foreach (var watchList in wlGet.WatchLists)
        {
          // The reply is matched by name, not id; the first match wins, and with no match the
          // symbol list stays empty.
          if (watchList.Name == _selectedWatchlist)
          {
            foreach (string s in watchList.WLPositions)
            {
              lwSymbols.Items.Add(s);
              _symbols.Add(s);
            }
            break;
          }
        }
        StatusLabel.Text = "";
        UseWaitCursor = false;
      }));
    }

    private void GetWatchlists()
    {
      // Fetches only while the list is empty, so once Initialize clears it, the next showing
      // downloads afresh.
      if (lwFidoWatch.Items.Count == 0 && !_requestInFlight)
      {
        UseWaitCursor = true;
        _requestInFlight = true;
        StatusLabel.Text = "Downloading Watchlists from Dratefen...";
        OLTXWatchListGetRequest wlGet = new OLTXWatchListGetRequest("");
        wlGet.RunAsynchronously(receiveWatchLists);
      }
    }

    private void receiveWatchLists(OLTXRequest request, bool success)
    {
      OLTXWatchListGetRequest wlGet = (OLTXWatchListGetRequest)request;
      this.Invoke(new Action(() =>
      {
        _requestInFlight = false;
        // ListView.Clear removes columns as well as items, which is why the column is added again
        // on every fill.
        lwFidoWatch.Clear();
        lwFidoWatch.Groups.Clear();
        // Create groups for ListView using default grouping style
        ListViewGroup groupCreated = new ListViewGroup("Customer Created");
        lwFidoWatch.Groups.Add(groupCreated);
        ListViewGroup groupAccount = new ListViewGroup("Customer Account");
        lwFidoWatch.Groups.Add(groupAccount);

        lwFidoWatch.Columns.Add("Watchlist Name", 150);

        ListViewItem item;
        // Without a session there is no account list, so no account is offered.
        List<Account> accs = DratefenAuthenticationProvider.Instance.AccountList ?? new List<Account>();
        foreach (var acct in accs)
        {
          if (!acct.IsPaperAccount && acct.Positions.Count > 0)
          {
            item = new ListViewItem(acct.AccountNumber, groupAccount);
            item.Tag = acct;
            lwFidoWatch.Items.Add(item);
          }
        }
        foreach (var watchList in wlGet.WatchLists)
        {
          item = new ListViewItem(watchList.Name, groupCreated);
          item.Tag = watchList;
          lwFidoWatch.Items.Add(item);
        }
        // Counts accounts and watchlists together, so the empty message appears only when both are
        // absent.
        if (lwFidoWatch.Items.Count < 1)
        {
          StatusLabel.Text = "No Dratefen Watchlists are available to import.";
        }
        else
        {
          StatusLabel.Text = "Please double-click to select a Watchlist to import.";
        }
        UseWaitCursor = false;
      }));

    }

    private void DratefenWizardImport_VisibleChanged(object sender, EventArgs e)
    {
      // Becoming visible again retries the download, but only while GetWatchlists finds the list
      // still empty.
      if (Visible)
        GetWatchlists();
    }

    private void DratefenWizardImport_Load(object sender, System.EventArgs e)
    {
      GetWatchlists();
    }
  }
}
