/*
 * One bindable row in an agent list. Each setter stores the new value and then raises
 * PropertyChanged through BaseViewModel so bound views refresh. Loading and NotLoading are derived
 * from Info, where the text "-" means loading.
 */
using System;

namespace AgentManager.BLL.ViewModels
{
  public class AgentListViewModel : BaseViewModel
  {
    #region Fields

    private string _header;
    private string _pathInstallation;
    private bool _isRoot;
    private StatusAgent _status;
    private int _index;
    private string _version;
    private string _info;

    #endregion Fields

    public AgentListViewModel()
    {
      _header = string.Empty;
      _pathInstallation = string.Empty;
      _isRoot = false;
      _status = StatusAgent.NotCompleted;
      // An index of -1 marks a row not yet numbered; Version and Info start as null, so Loading is
      // false at first.
      _index = -1;
    }

    #region Properties

    public string Header
    {
      get { return _header; }
      set
      {
        _header = value;
        OnPropertyChanged("Header");
      }
    }

    public string PathInstallation
    {
      get { return _pathInstallation; }
      set
      {
        _pathInstallation = value;
        OnPropertyChanged("PathInstallation");
      }
    }

    public bool IsRoot
    {
      get { return _isRoot; }
      set
      {
        _isRoot = value;
        OnPropertyChanged("IsRoot");
      }
    }

    public StatusAgent Status
    {
      get { return _status; }
      set
      {
        _status = value;
        OnPropertyChanged("Status");
      }
    }

    public int Index
    {
      get { return _index; }
      set
      {
        _index = value;
        OnPropertyChanged("Index");
      }
    }

    public string Version
    {
      get { return _version; }
      set
      {
        _version = value;
        OnPropertyChanged("Version");
      }
    }

    public string Info
    {
      get { return _info; }
      set
      {
        _info = value;
        OnPropertyChanged("Info");
        // The two derived properties have no setters of their own, so they are only refreshed by
        // being announced whenever Info changes.
        OnPropertyChanged("Loading");
        OnPropertyChanged("NotLoading");
      }
    }

    public bool Loading => Info == "-";
    public bool NotLoading => !Loading;

    #endregion Properties
  }
}
