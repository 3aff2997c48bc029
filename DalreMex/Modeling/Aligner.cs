/*
 * Represents one aligner step of a tooth as a 3D transformation, plus the movement speed from the
 * step before it. Its position in the owning tooth's Aligners collection gives its key and its
 * previous and next neighbours. Speed comes from passing the previous and current transforms to
 * the tooth's MovementsCalculator. The separate rotation/angulation and translation transforms let
 * speed be measured for one kind of movement only.
 */
using System;
using System.Windows.Media.Media3D;
using DalreMex.Extensions;
using HelixToolkit.Wpf;

namespace DalreMex.Modeling
{
    public class Aligner
    {
        public Transform3D Transformation { get; set; }

        public Transform3D RotationAngulationTransformation { get; set; }
        public Transform3D TranslationTransformation { get; set; }

        public double Speed { get; set; }

        /// <summary>
        /// Combines the current transformation with the new one, existing part first, so repeated
        /// calls add up movement instead of replacing it.
        /// </summary>
        public void AddTransformation(Transform3D transform)
        {
            Transformation = Transform3DHelper.CombineTransform(Transformation, transform);
        }

        /// <summary>
        /// The key argument is not stored, because Key is derived from position. Speed starts at
        /// zero and the transformation at identity, meaning no movement yet.
        /// </summary>
        public Aligner(int key, ToothGalronexVisual3D myTooth)
        {
            MaxSpeed = 0.25;
            MaxRotationAngulationSpeed = 0.25;
            MaxTranslationSpeed = 0.25;
            TranslationMultiplyer = 1;
            Speed = 0;
            Transformation = Transform3D.Identity;
            MyTooth = myTooth;
        }

        /// <summary>
        /// Resets this step to a cloned copy of the previous aligner's pose, so later edits leave
        /// the previous one untouched, or to identity for the first aligner. Speed becomes zero
        /// because there is no movement from the previous step.
        /// </summary>
        public void CloneLastAligner()
        {
            if (PreviousAligner != null)
            {
                Transformation = PreviousAligner.Transformation.Clone();
            }
            else
            {
                Transformation = Transform3D.Identity;
            }

            Speed = 0;
        }


        /// <summary>
        /// Index times 100. For example, the third aligner (index 2) gets key 200.
        /// </summary>
        public int Key => MyTooth.Aligners.IndexOf(this)*100;

        public ToothGalronexVisual3D MyTooth { get; set; }

        /// <summary>
        /// The copy's Key depends on where it is later placed in MyTooth.Aligners, not on the key
        /// passed here.
        /// </summary>
        public object Clone(int key)
        {
            return new Aligner(key, MyTooth)
            {
                Transformation = Transformation.Clone(),
                Speed = Speed
            };
        }

        /// <summary>
        /// Null for the first aligner, whose node has no predecessor.
        /// </summary>
        public Aligner PreviousAligner
        {
            get
            {
                var previous = MyTooth.Aligners[this].Previous;
                return previous?.Value;
            }
        }


        public Aligner Value => this;

        public bool IsSetup { get; set; }
       

        /// <summary>
        /// Angular degrees per tenth of a mm.
        /// </summary>
        public double MaxSpeed { get; set; }

        /// <summary>
        /// Angular degrees per tenth of a mm
        /// </summary>
        public double MaxRotationAngulationSpeed { get; set; }

        /// <summary>
        /// mm per 10th of a mm.
        /// </summary>
        public double MaxTranslationSpeed { get; set; }

        /// <summary>
        /// The translational movement of the tooth is in mm (rather than 10th of a mm).  This is the translational multiplyer.  Setting this value to 10 results in the same speed as the angular movement.
        /// </summary>
        public double TranslationMultiplyer { get; set; }

        /// <summary>
        /// Angular degrees per tenth of a mm
        /// </summary>
        public double AngulationRotationSpeed { get; internal set; }

        /// <summary>
        /// mm per 10th of a mm
        /// </summary>
        public double TranslationSpeed { get; internal set; }

        /// <summary>
        /// Needs a previous aligner, because the overload reads its transforms directly.
        /// </summary>
        public void CalculateSpeed(SpeedType speedType = SpeedType.Combined)
        {
            Speed = CalculateSpeed(PreviousAligner, speedType);
        }

        /// <summary>
        /// Compares the full transforms by default, or only the rotation/angulation or translation
        /// parts. If the chosen part is unset on the source aligner, the source falls back to its
        /// full transformation, while the target's part is passed unchanged.
        /// </summary>
        public double CalculateSpeed(Aligner fromAligner, SpeedType speedType = SpeedType.Combined)
        {
            var fromAlignerTransformation = fromAligner.Transformation;
            var toAlignerTransformation = Transformation;

            if(speedType==SpeedType.RotationAngulation)
            {
                fromAlignerTransformation = fromAligner.RotationAngulationTransformation;
                toAlignerTransformation = RotationAngulationTransformation;
            }

            if (speedType == SpeedType.Translation)
            {
                fromAlignerTransformation = fromAligner.TranslationTransformation;
                toAlignerTransformation = TranslationTransformation;
            }

            if (fromAlignerTransformation == null) fromAlignerTransformation = fromAligner.Transformation;

            return MyTooth.MovementsCalculator.CalculateSpeed(
                fromAlignerTransformation,
                toAlignerTransformation);
        }

        /// <summary>
        /// Uses the same node lookup as PreviousAligner and returns null at either end of the
        /// sequence.
        /// </summary>
        public Aligner Next()
        {
            var next = MyTooth.Aligners[this].Next;
            return next?.Value;
        }

        public Aligner Previous()
        {
            var next = MyTooth.Aligners[this].Previous;
            return next?.Value;
        }
    }
}
