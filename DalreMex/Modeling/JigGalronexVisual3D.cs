/*
 * A crimson jig visual that follows one bracket. UpdateMyObject binds the bracket whose ObjectId
 * matches the parent model's ALB file object; otherwise MyBracket falls back to the nearest arch
 * bracket by original center. FinalTransform3D applies that bracket's last revision, then an
 * optional uniform scale about the bracket center. The jig shows only in the bracketing section
 * with Show Jigs checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling {
    public sealed class JigGalronexVisual3D : GalronexVisual3D, IJig {
        public BracketGalronexVisual3D _myBracket;

        public JigGalronexVisual3D(int index, TheModel parentTheModel, GalronexViewPort galronexViewPort, Model3D content)
            : base(index, parentTheModel, galronexViewPort, content) {
                Paint();
        }

        public override void UpdateMyObject(List<GalronexVisual3D> visuals = null) {
            base.UpdateMyObject();

            //We are choosing between the visuals given or all the visuals.
            //We must look for the fist one in both cases.

            var theVisuals = ((IEnumerable<GalronexVisual3D>)visuals ?? MainViewModel.AllVisuals).OfType<BracketGalronexVisual3D>();

            // With no ALB file object, or no matching bracket among the candidates, the previously
            // bound bracket is kept.
            if (ParentTheModel.ALBFile != null && ParentTheModel.ALBFile.MyObject != null) {
                var theFirstBracket = theVisuals.FirstOrDefault(p => p.ObjectId == ParentTheModel.ALBFile.MyObject);
                if (theFirstBracket != null) {
                    _myBracket = theFirstBracket;
                }
            }
        }

        public override bool ShouldBeOnScreen {
            get {
                // These checks run before the base rule, so a jig stays hidden outside bracketing
                // whatever its own visibility.
                if (!GalronexViewPort.GalronexContextMenu.GetMenuItem("Show Jigs").IsChecked ||
                    MainViewModel.ModelStatus.Section != ModelSection.Bracketing)
                    return false;
                return base.ShouldBeOnScreen;
            }
        }

        public override Color Color {
            get { return Colors.Crimson; }
        }

        public BracketGalronexVisual3D MyBracket {
            get {
                // The nearest bracket is cached, so this search runs once unless UpdateMyObject
                // replaces it; with no arch brackets it returns null and caches nothing.
                if (_myBracket == null) {
                    //get the a bracket
                    var firstBracket = ArchBrackets.FirstOrDefault();
                    if (firstBracket != null) {
                        var distance = firstBracket.OriginalCenter.DistanceTo(OriginalCenter);
                        var theCorrectBracket = firstBracket;
                        foreach (var b in ArchBrackets) {
                            // Strict less-than keeps the earlier bracket on ties.
                            if (b.OriginalCenter.DistanceTo(OriginalCenter) < distance) {
                                distance = b.OriginalCenter.DistanceTo(OriginalCenter);
                                theCorrectBracket = b;
                            }
                        }
                        _myBracket = theCorrectBracket;
                    }
                    else
                        return null;
                }

                return _myBracket;
            }
        }

        public override Transform3D FinalTransform3D {
            get {
                Transform3D scaleFinalJig = Transform3D.Identity;
                // Scale 1.2 gives a factor of 1.2 on all three axes about the bracket center;
                // without a bracket or a scale, the scale step is identity.
                if (MyBracket != null && Scale != null) {
                    scaleFinalJig = new ScaleTransform3D(new Vector3D(Scale.Value, Scale.Value, Scale.Value),
                                                         MyBracket.Center);
                }
                return Transform3DHelper.CombineTransform(MyBracket != null ? MyBracket.LastRevision : Transform3D.Identity,
                                                              scaleFinalJig);

            }
        }

        public double? Scale { get; set; }
    }
}
