/*
 * Tracks which section and version of the loaded models are shown and which layers are visible.
 * Setting Section or SelectedVersion recomputes Version. For each arch and model type, Version
 * holds the highest version in the current section, capped at the selected version. The
 * constructor needs a non-empty FileList. It creates Version before assigning SelectedVersion
 * because that setter writes into Version.
 */
using System;
using System.Linq;
using System.Windows;
using Modeling;

namespace DalreMex
{
	public class ModelStatus
	{
		private int _section;

		/// <summary>
		/// FileList holds at least one model once construction succeeds, so these Max calls have
		/// values to compare.
		/// </summary>
		public int MaxSection { get { return FileList.Models.Max(p => p.Section);  }}
		public int MaxVersion { get { return FileList.Models.Max(p => p.Version); } }

		public delegate void ShowBaseChangedHandler(bool value);
		public event ShowBaseChangedHandler ShowBaseChanged;

		public delegate void SectionChangedHandler(double value);
		public event SectionChangedHandler SectionChanged;

		public int Section
		{
			get { return _section; }
			set
			{
				_section = value;
				// Listeners get the new section, passed as a double, before Version is recomputed
				// for it.
				if (SectionChanged != null)
				{
					SectionChanged.Invoke(value);
				}
				UpdateSelectedVersion(SelectedVersion);
			}
		}

		private bool Showbase { get; set; }

		#region Public Variables

		/// <summary>
		/// Sets if the base is visible.
		/// </summary>
		public bool ShowBase
		{
			get { return Showbase; }
			set { Showbase = value; }
		}

		/// <summary>
		/// Sets if the Brackets are visible.
		/// </summary>
		public bool ShowBrackets { set; get; }

		public class Versions
		{
			public int UpperBase { set; get; }
			public int UpperTooth { set; get; }
			public int UpperBrackets { set; get; }
            public int LowerBase { set; get; }
			public int LowerTooth { set; get; }
			public int LowerBrackets { set; get; }
            public bool Latest { set; get; }
		}

        private int _selectedVersion;
		public int SelectedVersion
		{
			get { return _selectedVersion; }
			set
			{
				_selectedVersion = value;
				UpdateSelectedVersion(_selectedVersion);
			}
		}

		public Versions Version { private set; get; }

		#endregion

		#region The File Models

		private FileList FileList { set; get; }

		#endregion

		#region Selection Methods

		// Using LINQ search the available versions.
		private void UpdateSelectedVersion(int version)
		{
			// For each of the six arch and type pairs the result is min(highest version in
			// Section, version). For example, with upper tooth versions 1, 3 and 4 in this
			// section, selecting 3 gives 3 and selecting 5 gives 4. A pair with no models in the
			// section keeps its earlier value, still capped by version.
			var eixo = from p in FileList.Models where p.ModelType == TheModel.ModelTypes.Base && p.Arch == TheModel.Arches.Upper && p.Section == Section select p.Version;
			// eixo is a deferred query, so Count and Max each run it over FileList.Models.
			if (eixo.Count() > 0)
			{
				Version.UpperBase = eixo.Max();
			}
			if (version < Version.UpperBase)
			{
				Version.UpperBase = version;
			}
			eixo = from p in FileList.Models
					where p.ModelType == TheModel.ModelTypes.Base && p.Arch == TheModel.Arches.Lower && p.Section == Section
					select p.Version;
			if (eixo.Count() > 0)
			{
				Version.LowerBase = eixo.Max();
			}
			if (version < Version.LowerBase)
			{
				Version.LowerBase = version;
			}

			eixo = from p in FileList.Models where p.ModelType == TheModel.ModelTypes.Tooth && p.Arch == TheModel.Arches.Upper && p.Section == Section select p.Version;
			if (eixo.Count() > 0)
			{
				Version.UpperTooth = eixo.Max();
			}
			if (version < Version.UpperTooth)
			{
				Version.UpperTooth = version;
			}
			eixo = from p in FileList.Models
					where p.ModelType == TheModel.ModelTypes.Tooth && p.Arch == TheModel.Arches.Lower && p.Section == Section
					select p.Version;
			if (eixo.Count() > 0)
			{
				Version.LowerTooth = eixo.Max();
			}
			if (version < Version.LowerTooth)
			{
				Version.LowerTooth = version;
			}
			eixo = from p in FileList.Models where p.ModelType == TheModel.ModelTypes.Bracket && p.Arch == TheModel.Arches.Upper && p.Section == Section select p.Version;
			if (eixo.Count() > 0)
			{
				Version.UpperBrackets = eixo.Max();
			}
			if (version < Version.UpperBrackets)
			{
				Version.UpperBrackets = version;
			}
			eixo = from p in FileList.Models
					where p.ModelType == TheModel.ModelTypes.Bracket && p.Arch == TheModel.Arches.Lower && p.Section == Section
					select p.Version;
			if (eixo.Count() > 0)
			{
				Version.LowerBrackets = eixo.Max();
			}
			if (version < Version.LowerBrackets)
			{
				Version.LowerBrackets = version;
			}
		}

		#endregion

		//Constructor
		public ModelStatus(FileList modellist)
		{
			// With a null or empty list, the app shows a message and exits with code 1, so no
			// instance is left without models.
			if (modellist != null && modellist.Models.Count != 0)
			{
				Version = new Versions();


				FileList = modellist;
				// This first recompute uses the default Section of 0; the Section assignment below
				// recomputes for the chosen section.
				SelectedVersion = FileList.Models.Max(p => p.Version);
				
				if(FileList.Models.Any(p=>p.ModelType == TheModel.ModelTypes.Base))
				{
                    ShowBase = true;
                    // Starts at the lowest section that has a base model, or else the lowest
                    // section overall.
                    Section = (from p in FileList.Models where p.ModelType == TheModel.ModelTypes.Base select p.Section).Min();
				}
				else
				{
                    Section = FileList.Models.Min(p => p.Section);
				}
                ShowBrackets = FileList.Models.Any(p => p.ModelType == TheModel.ModelTypes.Bracket);
			}
			else
			{
				MessageBox.Show("No Files Found.");
				Environment.Exit(1);
			}
		}
	}
}
