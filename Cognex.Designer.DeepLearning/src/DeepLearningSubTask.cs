using System;
using System.Linq;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Sequences.Internal;

namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// DeepLearning subTask
    /// </summary>
    [TypeName("DeepLearningSubTask")]
    public abstract class DeepLearningSubTask<ImageType>
        : DeepLearningSubTaskBase
    {
        protected DeepLearningSubTask(IRegister register) : base(register) { }

        /// <summary>
        /// Convert the imputted image to a ViDi image
        /// Expected to handle conversion of an array of bytes, or an Open/Visionpro image
        /// </summary>
        /// <param name="imageToConvert">Image to convert to ViDi image</param>
        /// <returns>Converted ViDi image</returns>
        protected abstract ViDi2.IImage ConvertToViDiImage(ImageType imageToConvert);

        /// <summary>
        /// If the image being recorded has contains additional info to be added to a ViDi calibration image, Then this abstract method
        /// needs to be override to use it.
        /// </summary>
        /// <param name="image">Image to get calibration information from and pass to ViDi image</param>
        protected abstract void AddCalibrationInformationForImage(ImageType image);

        /// <summary>
        /// Complete the initialization of the sequence
        /// </summary>
        public override void CompleteInitialization()
        {
            //Create Image input
            CreateAndAppendIndestructibleInputPin(ImagePinName, typeof(ImageType));

            // The image pin is added before the base initialization runs.
            base.CompleteInitialization();
        }        

        private void CreateAndAppendIndestructibleInputPin(string name, Type t)
        {
            // Only one pin is created per name, so calling this again does not duplicate the image
            // input.
            if (Inputs.ContainsKey(name) == false)
            {
                SubTaskInOutBlockPin pin = new IndestructibleSubTaskInputPin(name, t, this) //You set sequences as owners of all the pins on it.
                {
                    Index = Inputs.Any() ? Inputs.Max(p => p.Value.Index) + 1 : 0,
                    IsInput = true
                };
                Inputs.Add(name, pin);
            }
        }

        /// <summary>
        /// Called in Run before executing the Execution method
        /// </summary>
        protected override void ExecutionBegin()
        {
            var image = (ImageType) Inputs[ImagePinName].Value;

            // A missing image ends the step here, before any conversion or recording.
            if (image == null)
            {
                throw new System.InvalidOperationException("No input image provided");
            }      
            
            //Convert image to ViDi image
            Image = ConvertToViDiImage(image);

            //Image added for Recording
            if (InternalMode != DeepLearningMode.Tweaking)
            {
                // Train and Record store the image for later training; every other mode except
                // Tweaking is treated as production. Tweaking only converts the image.
                if (InternalMode == DeepLearningMode.Train || InternalMode == DeepLearningMode.Record)
                {
                    // When TrainingStream is null the image is not stored and AddedFilename
                    // becomes null, but calibration information is still added.
                    AddedFilename = TrainingStream?.Database.AddImage(Image, Cognex.Designer.DeepLearning.Properties.Resources.Image);
                    AddCalibrationInformationForImage(image);
                }
                else //Production
                {
                    try
                    {
                        Sample?.Dispose();
                    }
                    catch (ViDi2.Exception e)
                    {
                        Logger.Error(e.Message);
                    }
                    // Any earlier sample is released first so each production run analyses a new
                    // sample built from the current image; a failure while disposing is only
                    // logged and does not stop the run.
                    Sample = Stream.CreateSample(Image);
                }
            }

            // The base begin step runs only after Image, and Sample or AddedFilename, are set.
            base.ExecutionBegin();
        }
    }
}
