using Microsoft.ML;
using System;
using System.Linq;
using System.Reflection;
using AutoMate.Plugins.Advanced.MLCore;

namespace AutoMate.Plugins.Advanced.ML
{
    /// <summary>
    /// A client for interacting with machine learning models using ML.NET.
    /// Provides functionality to load models and perform predictions.
    /// </summary>
    public class MachineLearningClient : IMachineLearningClient, IDisposable
    {
        /// <summary>
        /// The ML.NET context used for model operations.
        /// </summary>
        private MLContext? _mlContext;

        /// <summary>
        /// The loaded ML.NET model for predictions.
        /// </summary>
        private ITransformer? _mlModel;

        /// <summary>
        /// Gets the input type used by the loaded model.
        /// The behavior is undefined if no model has been loaded.
        /// </summary>
        public Type InputType
        {
            // Returns null until LoadModel has stored a type.
            get => _inputType!;
        }

        /// <summary>
        /// The type used for model input.
        /// </summary>
        private Type? _inputType;

        /// <summary>
        /// Gets the output type used by the loaded model.
        /// The behavior is undefined if no model has been loaded.
        /// </summary>

        public Type OutputType
        {
            get => _outputType!;
        }

        /// <summary>
        /// The type used for model output.
        /// </summary>
        private Type? _outputType;

        /// <summary>
        /// The prediction engine used to make predictions with the model.
        /// </summary>
        private object? _predictionEngine;

        /// <summary>
        /// Indicates whether the object has been disposed.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Initializes a new instance of the <see cref="MachineLearningClient"/> class.
        /// The client is not bound to any specific model until a model is loaded.
        /// </summary>
        public MachineLearningClient()
        {
            _mlContext = new MLContext();
        }

        /// <summary>
        /// Loads a trained ML.NET model from a specified path.
        /// </summary>
        /// <param name="modelPath">The file path of the model to load.</param>
        /// <param name="input">The type of the input data for the model.</param>
        /// <param name="output">The type of the output data for the model.</param>
        /// <exception cref="Exception">Thrown if a model is already loaded or if there is an error loading the model.</exception>
        public void LoadModel(string modelPath, Type input, Type output)
        {
            // A client holds one model for its lifetime, and a second load is rejected.
            if (_mlModel is not null)
            {
                throw new Exception("Model already loaded");
            }
            try
            {
                // The types are stored before loading. If Load throws, _mlModel stays null, so
                // LoadModel can be called again.
                _inputType = input;
                _outputType = output;

                _mlModel = _mlContext!.Model.Load(modelPath, out var _);

                // CreatePredictionEngine is generic, and the input and output types are only known
                // at run time, so the method is closed over them by reflection.
                var methodInfo = _mlContext.Model
                    .GetType().GetMethods()
                    .FirstOrDefault(x => x.Name == "CreatePredictionEngine" && x.IsGenericMethod)!
                    .MakeGenericMethod(_inputType, _outputType);

                // The argument array matches the overload taking the transformer, an
                // ignore-missing-columns flag and input and output schema definitions. Passing
                // true tolerates model columns absent from the input type.
                _predictionEngine = methodInfo.Invoke(_mlContext.Model, [_mlModel, true, null, null]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Performs a prediction using the loaded model and the specified input.
        /// </summary>
        /// <param name="input">The input data for the prediction, should match the input type of the model.</param>
        /// <returns>The predicted output.</returns>
        /// <exception cref="Exception">Thrown if there is an error during the prediction process.</exception>
        public object Predict(object input)
        {
            try
            {
                // Requires a successful LoadModel. Predict is looked up by InputType, so the input
                // must be an instance of that type or Invoke throws.
                return _predictionEngine!.GetType().GetMethod("Predict", [_inputType!])
                    !.Invoke(_predictionEngine, [input])!;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Disposes the resources used by the <see cref="MachineLearningClient"/>.
        /// </summary>
        /// <param name="disposing">Indicates whether the method is called from the Dispose method or the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                // State is cleared only when a model was loaded. Otherwise the context is kept.
                if (_mlModel is not null)
                {
                    _predictionEngine = null;

                    _inputType = null;
                    _outputType = null;

                    _mlModel = null;
                    _mlContext = null;
                }

                // Later Dispose calls do nothing.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Cleans up resources used by the <see cref="MachineLearningClient"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
