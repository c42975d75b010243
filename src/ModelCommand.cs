/*
 * Implements ICommand around delegates, adds an observable on/off state, and provides a proxy that
 * forwards to a command looked up by name in CommandRegistry. RemoteModelCommand resolves its
 * target again on every Execute, CanExecute and State access. It moves its event handlers when the
 * target changes and re-raises the target's CanExecuteChanged and PropertyChanged as its own.
 * Every proxy is tracked by weak reference in a static list, so RefreshRemoteCanExeutes can signal
 * all live ones without keeping them alive.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// A command class
	/// Takes delegates to set up
	/// </summary>
	public class ModelCommand : ICommand
	{
		private ModelCommandExecute _Execute;
		private ModelCommandCanExecute _CanExecute;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Execute"></param>
        /// <param name="CanExecute"></param>
		public ModelCommand(ModelCommandExecute Execute, ModelCommandCanExecute CanExecute)
		{
			_Execute = Execute;
			_CanExecute = CanExecute;
		}

        /// <summary>
        /// Execute()
        /// </summary>
        /// <param name="Parameter"></param>
		public virtual void Execute(object Parameter)
		{
			// The guard is checked again here, so a direct call cannot run the action while
			// CanExecute is false.
			if (_CanExecute != null && !_CanExecute(Parameter))
				return;
			if (_Execute != null)
				_Execute(Parameter);
		}

        /// <summary>
        /// CanExecute()
        /// </summary>
        /// <param name="Parameter"></param>
		public virtual bool CanExecute(object Parameter)
		{
			// Without a guard delegate the command is enabled only when it has an action; with
			// neither delegate it reports false.
			if (_CanExecute != null)
				return _CanExecute(Parameter);
			else
				return _Execute != null;
		}

		public virtual event EventHandler CanExecuteChanged;

		/// <summary>
		/// Owners call this to raise CanExecuteChanged when the conditions behind their guard
		/// change.
		/// </summary>
		public void OnCanExecuteChanged(object sender, EventArgs e)
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged(sender, e);
		}

		/// <summary>
		/// Leaves both delegates null, so unless a subclass overrides them Execute does nothing and
		/// CanExecute returns false.
		/// </summary>
		protected ModelCommand() { }
	}

    /// <summary>
    /// StateModelCommand
    /// </summary>
	public class StateModelCommand : ModelCommand, INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Execute"></param>
        /// <param name="CanExecute"></param>
        /// <param name="bInitialState"></param>
		public StateModelCommand(ModelCommandExecute Execute, ModelCommandCanExecute CanExecute, bool bInitialState) : base(Execute, CanExecute){
			_bState = bInitialState;
		}

		public virtual bool State {
			get { return _bState; }
			set {
				// Assigning the current value raises no PropertyChanged.
				if (_bState == value)
					return;
				_bState = value;				
				OnPropertyChanged("State");						
			}
		}
        
		private bool _bState;

		public virtual event PropertyChangedEventHandler PropertyChanged;
        
        /// <param name="Propertyname"></param>
		private void OnPropertyChanged(string Propertyname)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(Propertyname));
		}

		protected StateModelCommand() { }
	}

    /// <summary>
    /// RemoteModelCommand : used to invoke a command in a object somewhere else in the application
    /// </summary>
	public class RemoteModelCommand : StateModelCommand
	{
        /// <summary>
        /// Execute the command if it can
        /// </summary>
        /// <param name="Parameter"></param>
		public override void Execute(object Parameter)
		{
			// The target is resolved on each call, so a command registered under the name later is
			// picked up.
			ICommand cmd = GetRemoteCommand();
			if (cmd == null) return;
			if (!cmd.CanExecute(Parameter))
				return;
			cmd.Execute(Parameter);
		}

        /// <param name="Parameter"></param>
        /// <returns></returns>
		public override bool CanExecute(object Parameter)
		{
			ICommand cmd = GetRemoteCommand();
			return cmd != null && cmd.CanExecute(Parameter);
		}

		public override bool State {
			// Reads false, and ignores writes, when there is no target or the target carries no
			// state.
			get { ICommand cmd = GetRemoteCommand();
					return (cmd is StateModelCommand) && ((cmd as StateModelCommand).State); }
			set {
					ICommand cmd = GetRemoteCommand();
					if (cmd is StateModelCommand)
						(cmd as StateModelCommand).State = value;
			}
		}

		/// <summary>
		/// Weak references let tracked proxies be collected; the finalizer takes each entry out
		/// again.
		/// </summary>
		static private List<WeakReference> AllRemoteCommands = new List<WeakReference>();

		public RemoteModelCommand()
		{
			_wr = new WeakReference(this, false);
			_wr.Target = this;
			// The list is shared with the finalizer thread and RefreshRemoteCanExeutes, so every
			// access takes the lock.
			lock(AllRemoteCommands)
				AllRemoteCommands.Add(_wr);
		}

        ~RemoteModelCommand()
		{
			lock(AllRemoteCommands)
			   AllRemoteCommands.Remove(_wr);
		}

		public static void RefreshRemoteCanExeutes()
		{
			lock (AllRemoteCommands)
				foreach (WeakReference wr in AllRemoteCommands)
				{
					// Entries whose proxy has been collected have a null Target and are skipped.
					RemoteModelCommand rmc = wr.Target as RemoteModelCommand;
					if (rmc != null)
						rmc.RemoteExecuteChanged(rmc, new EventArgs());
				}
		}

		public string RemoteCommandName { get; set; }

		private ICommand _LastRemoteCommand;

        /// <returns></returns>
		private ICommand GetRemoteCommand()
        {          
			ICommand remoteCommand = CommandRegistry.FindCommandToFire(RemoteCommandName);
			// Handlers are moved only when the resolved command changes, keeping one subscription
			// on the current target; the old target is unhooked first so it stops forwarding.
			// The subscriptions are weak, so a long-lived target does not keep a discarded proxy
			// alive and its finalizer can take it out of AllRemoteCommands.
			if (remoteCommand == _LastRemoteCommand)
				return remoteCommand;
			if (_LastRemoteCommand != null)
			{
				CanExecuteChangedEventManager.RemoveHandler(_LastRemoteCommand, RemoteExecuteChanged);
				if (_LastRemoteCommand is StateModelCommand)
					PropertyChangedEventManager.RemoveHandler(_LastRemoteCommand as StateModelCommand, RemotePropertyChanged, String.Empty);
			}
			if (remoteCommand != null)
			{
				CanExecuteChangedEventManager.AddHandler(remoteCommand, RemoteExecuteChanged);
				if (remoteCommand is StateModelCommand)
					PropertyChangedEventManager.AddHandler(remoteCommand as StateModelCommand, RemotePropertyChanged, String.Empty);
			}
			_LastRemoteCommand = remoteCommand;
			return remoteCommand;
		}

		/// <summary>
		/// Raised only after a target has been resolved and hooked, or from
		/// RefreshRemoteCanExeutes.
		/// </summary>
		public override event EventHandler CanExecuteChanged;

        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void RemoteExecuteChanged(object sender, EventArgs e)
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged(sender, e);
		}

        public override event PropertyChangedEventHandler PropertyChanged;

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raised with the proxy as sender, so bindings to its State see the change.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
        
        private WeakReference _wr;
    }
}
