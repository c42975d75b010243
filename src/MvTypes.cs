/*
 * Defines an empty event-args type for a model shutdown notice and a struct pairing an
 * MvExpertLevel with any config object.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	public class ModelShuttingDownEventArgs : EventArgs
	{
		public ModelShuttingDownEventArgs()
		{
		}
	}

	public struct MvViewHint
	{
		public MvViewHint(MvExpertLevel lev, object conf)
		{
			level = lev;
			config = conf;
		}

		public MvExpertLevel level;
		public object config;
	}
}
