using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;


namespace Braveren.AppFramework.WPF.Shell
{
	/// <summary>
	/// Base class that represents a Shell Object.
	/// </summary>
	public partial class ShellItem : DependencyObject, IDisposable, IComparable, INotifyPropertyChanged
	{
		PIDL m_PIDL;
		ImageSource m_SmallIcon;
		ImageSource m_LargeIcon;
		bool m_Disposed;

		/// <summary>
		/// Constructor accepting a PIDL as a nint.
		/// </summary>
		/// <param name="pidl">PIDL as an nint.</param>
		public ShellItem(nint pidl) : this(new PIDL(pidl, false)) { }

		/// <summary>
		/// Constructor accepting a PIDL as an IDL object.
		/// </summary>
		/// <param name="pidl">PIDL as an IDL object.</param>
		public ShellItem(PIDL pidl)
		{
			this.m_PIDL = pidl;
			this.Init();
		}

		/// <summary>
		/// Constructor accepting a fully qualified path.
		/// </summary>
		/// <param name="path">Fully qualified path to file/folder.</param>
		public ShellItem(string path) : this(new PIDL(path)) { }

		/// <summary>
		/// Destructor.
		/// </summary>
		~ShellItem()
		{
			((IDisposable)this).Dispose();
		}
		//********************************************************************************

		/// <summary>
		/// Virtual method to initialize object.
		/// Derived classes can override this method to carry out aditional initialization tasks.
		/// </summary>
		protected virtual void Init() { }

		//********************************************************************************
		/// <summary>
		/// Gets the display name of the shell object.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.m_PIDL.DisplayName;
			}
		}

		//********************************************************************************

		/// <summary>
		/// Gets the fully qualified file system path of the shell object.
		/// </summary>
		public string Path
		{
			get
			{
				return this.m_PIDL.Path;
			}
		}

		//********************************************************************************
		/// <summary>
		/// Gets the PIDL of the shell object.
		/// </summary>
		public PIDL PIDL
		{
			get
			{
				return this.m_PIDL;
			}
		}

		//********************************************************************************
		/// <summary>
		/// Gets the small shell icon based on the shell icon index.
		/// </summary>
		public ImageSource SmallIcon
		{
			get
			{
				if (this.m_SmallIcon == null)
				{
					this.m_SmallIcon = ShellAPI.GetIcon(this.m_PIDL.Path,
					                                    false);
				}

				return this.m_SmallIcon;
			}
		}
     	//********************************************************************************
		/// <summary>
		/// Gets the large shell icon based on the shell icon index.
		/// </summary>
		public ImageSource LargeIcon
		{
			get
			{
				if (this.m_LargeIcon == null)
				{
					this.m_LargeIcon = ShellAPI.GetIcon(this.m_PIDL.Path, true);
				}
				return this.m_LargeIcon;
			}
		}
		//********************************************************************************
		#region IDisposable Members

		void IDisposable.Dispose()
		{
			if(false == m_Disposed)
			{
				m_Disposed = true;
				this.DisposeShellItem ();
				GC.SuppressFinalize(this);
			}
		}

		#endregion
		

		//********************************************************************************
		/// <summary>
		/// Method that disposes the ShellItem.  Derived classes can override this method to carry out aditional disposing.
		/// </summary>
		protected virtual void DisposeShellItem ()
		{
			if (m_PIDL != null)
			{
				m_PIDL.Dispose();
				m_PIDL = null;
			}
		}

		//********************************************************************************
		#region INotifyPropertyChanged Members
		
		/// <summary>Occurs when a property value changes. </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raises the <see cref="PropertyChanged"/> event. </summary>
		/// <param name="propertyName">Name of the property that has changed.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
