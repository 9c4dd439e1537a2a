using System;

namespace AutoMate.Plugins.Advanced.MLCore
{
    /// <summary>
    /// A client that loads a machine learning model and performs predictions with it.
    /// </summary>
    public interface IMachineLearningClient
    {
        /// <summary>
        /// Gets the input type used by the loaded model.
        /// </summary>
        Type InputType { get; }

        /// <summary>
        /// Gets the output type used by the loaded model.
        /// </summary>
        Type OutputType { get; }

        /// <summary>
        /// Loads a trained model from a path, for the given input and output types.
        /// </summary>
        void LoadModel(string modelPath, Type input, Type output);

        /// <summary>
        /// Performs a prediction with the loaded model for the given input.
        /// </summary>
        object Predict(object input);
    }
}
