/*
 * Turns loaded 3D model groups into typed visuals and keeps lookup lists. ModelList.LoadChilds
 * walks a Model3DGroup, builds one visual per child according to the parent model's type and arch,
 * and records each one under the parent file's name. FileList holds the loaded TheModel entries,
 * finds one by case-insensitive name, and applies opacity or visibility to the entries that match
 * optional arch and type filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using DalreMex;
using DalreMex.Modeling;

namespace Modeling
{
    /// <summary>
    /// Pairs one created visual with the file name of the model it came from.
    /// </summary>
    public class Model
    {
        public enum UnitTypes
        {
            Millimeter,
            Inch
        }

        public GalronexVisual3D Visual3D { get; set; }
        public string Name { get; set; }
    }

    public class ModelList
    {
        #region Properties

        /// <summary>
        /// Grows with every LoadChilds call and is not cleared here, unlike Model3DVisual, which
        /// each call replaces with a new list.
        /// </summary>
        public List<Model> Childrens { get; set; }
        public List<GalronexVisual3D> Model3DVisual { get; set; }

        #endregion

        #region Constructors and Destructor

        public ModelList()
        {
            Childrens = new List<Model>();
        }

        #endregion

        #region Public Methodes

        public List<GalronexVisual3D> LoadChilds(Model3DGroup models, TheModel parentTheModel, GalronexViewPort viewPort, int? index = null)
        {
            List<GalronexVisual3D> LoadedChilds = new List<GalronexVisual3D>();
            Model3DVisual = new List<GalronexVisual3D>();
             // Counter used only when index is null, because ?? evaluates i++ just then: three
             // children get 0, 1, 2 in group order, while a given index is shared by every child
             // and leaves i at 0.
             int i = 0;
            foreach (Model3D model in models.Children)
            {
                GalronexVisual3D visualModel;

                switch (parentTheModel.ModelType)
                {
                    case TheModel.ModelTypes.Base:
                        visualModel = new BaseGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    case TheModel.ModelTypes.Bracket:
                        visualModel = new BracketGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    case TheModel.ModelTypes.Tooth:
                        // Tooth models split by arch: Upper and Lower get their arch-specific
                        // visual, and any other arch value gets the plain tooth visual.
                        visualModel = parentTheModel.Arch == TheModel.Arches.Upper ? new UpperToothGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model)
                            : parentTheModel.Arch == TheModel.Arches.Lower ? new LowerToothGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model)
                            : new ToothGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    case TheModel.ModelTypes.Jig:
                        visualModel = new JigGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    case TheModel.ModelTypes.Root:
                        visualModel = new RootGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    case TheModel.ModelTypes.TemporaryRoot:
                        visualModel = new TemporaryRootGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    case TheModel.ModelTypes.Print:
                        visualModel = new PrintGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    case TheModel.ModelTypes.PostTreatmentSetup:
                        visualModel = new PostTreatmentGalronexVisual3D(index ?? i++, parentTheModel, viewPort, model);
                        break;
                    // An unhandled model type still produces an entry, so all three lists hold
                    // null at that position.
                    default:
                        visualModel = null;
                        break;
                }

                // Every child from one call gets the same name, the file-name part of the parent's
                // path.
                string Filename = System.IO.Path.GetFileName(parentTheModel.Path);

                Childrens.Add(new Model() { Visual3D = (GalronexVisual3D)visualModel, Name = Filename });
                Model3DVisual.Add(visualModel);
                LoadedChilds.Add(visualModel);
            }
            return LoadedChilds;
        }
        #endregion
    }

    public class FileList 
    {
        #region Properties

        public List<TheModel> Models { get; set; }

        /// <summary>
        /// Compares lowercased names, so "Upper" finds "upper"; returns null when no entry matches.
        /// </summary>
        public TheModel this[string name]
        {
            get
            {
                return Models.FirstOrDefault(p => p.Name.ToLower() == name.ToLower());
            }
        }
        #endregion

        #region Constructors and Destructor

        public FileList()
        {
            Models = new List<TheModel>();
        }

        #endregion

        #region Public Methodes
        /// <summary>
        /// Each argument left null skips its filter or its change; for example, arches Upper with
        /// visible false hides every upper model of any type, while a call with no arguments
        /// changes nothing.
        /// </summary>
        public void ChangeProperties(TheModel.Arches? arches = null, TheModel.ModelTypes? modeltypes = null, double? opacity = null, bool? visible = null)
        {
            // The filters compose and run each time a loop enumerates the query, so opacity and
            // visibility are applied to the same matching set.
            IQueryable<TheModel> models = Models.AsQueryable();
            if (arches != null)
            {
                models = models.Where(p => p.Arch == arches.Value);
            }
            if (modeltypes != null)
            {
                models = models.Where(p => p.ModelType == modeltypes.Value);
            }
            if (opacity != null)
            {
                foreach (var viewModel in models)
                {
                    viewModel.Opacity = opacity.Value;
                }
            }
            if (visible != null)
            {
                foreach (var viewModel in models)
                {
                    viewModel.Visible = visible.Value;
                }
            }
        }

        #endregion
    }
}
