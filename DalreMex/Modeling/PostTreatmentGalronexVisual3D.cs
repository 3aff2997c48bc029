/*
 * A viewport visual whose final placement is simply its own current Transform and whose visibility
 * depends only on its hidden flag.
 */
using DalreMex.Helpers;
using DalreMex.Modeling;

using HelixToolkit.Wpf;

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DalreMex.Modeling
{
    /// <summary>
    /// This represents a geometry shown in the <see cref="GalronexViewPort"/>.
    /// </summary>
    public class PostTreatmentGalronexVisual3D : GalronexVisual3D
    {

        #region Constructors

        public PostTreatmentGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
       : base(index, parentTheModel, galronexViewPort, content)
        {
        }
        #endregion

        #region Properties Overrides
        public override Transform3D FinalTransform3D
        { get  {
                // No section-based or tooth-based transform is combined in.
                return Transform;
            }
        
        }
        public override bool ShouldBeOnScreen => !IsHidden;

        #endregion



        #region Public API


        #endregion

       

        #region Implementation of Abstract Class
        public void Hide()
        {
            // Toggles the hidden flag instead of setting it, so two calls restore the original
            // state, then calls Show.
            IsHidden = !IsHidden;
            Show();   
        }
      
     

        #endregion







    }
}
