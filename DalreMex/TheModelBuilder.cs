/*
 * Builds a TheModel of a given arch and type holding one named Model. AddVisualGetFinalTheModel
 * links the visual to both and adds the Model to TheModel.Models.Childrens, so each further call
 * adds the same Model again.
 */
using DalreMex.Modeling;
using Modeling;

namespace DalreMex
{
	public class TheModelBuilder
	{
		private readonly string _name;
		private readonly TheModel.Arches _arch;
		public TheModelBuilder(string name, TheModel.Arches arch, TheModel.ModelTypes modelType)
		{
			_name = name;
			_arch = arch;
			TheModel = new TheModel {Arch = _arch, ModelType = modelType};
			Model = new Model {Name = _name};
		}

		public Model Model { get; set; }

		public TheModel AddVisualGetFinalTheModel(GalronexVisual3D visual)
		{
			visual.ParentTheModel = TheModel;
			Model.Visual3D = visual;
			TheModel.Models.Childrens.Add(Model);
			return TheModel;
		}

		public TheModel TheModel { get; set; }
	}
}
