/*
 * Tests MachineLearningClient against a small regression model trained on y = 2x. Each test trains
 * and saves a fresh model, loads it with the LineInput and LinePrediction types, then checks the
 * reported types, the predicted scores or the exception thrown. A client from LoadedClient is left
 * for the caller to dispose.
 */
using System;
using System.IO;
using Microsoft.ML;
using Microsoft.ML.Trainers;
using Xunit;

namespace AutoMate.Plugins.Advanced.ML.Tests
{
    public class LineInput
    {
        public float X { get; set; }
        /// <summary>
        /// The regression trainer reads its target from the column named Label by default.
        /// </summary>
        public float Label { get; set; }
    }

    public class LinePrediction
    {
        /// <summary>
        /// Matches by name the Score column the regression trainer writes, so the prediction lands
        /// here.
        /// </summary>
        public float Score { get; set; }
    }

    public class MachineLearningClientTests
    {
        /// <summary>
        /// Trains a model on y = 2x, saves it to a temp file and returns its path.
        /// </summary>
        private static string SaveLineModel()
        {
            // A fixed seed and one thread make training repeatable, so the tolerances below hold
            // every run.
            var mlContext = new MLContext(seed: 1);
            var rows = Array.ConvertAll(new[] { 1f, 2f, 3f, 4f, 5f, 6f }, x => new LineInput { X = x, Label = 2 * x });
            var data = mlContext.Data.LoadFromEnumerable(rows);
            var pipeline = mlContext.Transforms.Concatenate("Features", nameof(LineInput.X))
                .Append(mlContext.Regression.Trainers.Sdca(new SdcaRegressionTrainer.Options { NumberOfThreads = 1 }));
            // GetTempFileName creates an empty file, which Save then overwrites.
            var path = Path.GetTempFileName();
            mlContext.Model.Save(pipeline.Fit(data), data.Schema, path);
            return path;
        }

        private static MachineLearningClient LoadedClient()
        {
            var client = new MachineLearningClient();
            client.LoadModel(SaveLineModel(), typeof(LineInput), typeof(LinePrediction));
            return client;
        }

        [Fact]
        public void PredictsWithTheCallersTypes()
        {
            using var client = LoadedClient();

            Assert.Equal(typeof(LineInput), client.InputType);
            Assert.Equal(typeof(LinePrediction), client.OutputType);
            // Expected score is 2 × 1.5 = 3, accepted within 0.1.
            Assert.Equal(3f, ((LinePrediction)client.Predict(new LineInput { X = 1.5f })).Score, 0.1f);
            Assert.Equal(10f, ((LinePrediction)client.Predict(new LineInput { X = 5f })).Score, 0.1f);
        }

        [Fact]
        public void SecondLoadThrows()
        {
            using var client = LoadedClient();

            // Throws needs exactly the Exception type, not a subclass.
            var ex = Assert.Throws<Exception>(() => client.LoadModel(SaveLineModel(), typeof(LineInput), typeof(LinePrediction)));
            Assert.Equal("Model already loaded", ex.Message);
        }

        [Fact]
        public void LoadFromMissingPathThrows()
        {
            using var client = new MachineLearningClient();

            // A fresh Guid file name points to a path that does not exist.
            Assert.Throws<FileNotFoundException>(() => client.LoadModel(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip"), typeof(LineInput), typeof(LinePrediction)));
        }

        [Fact]
        public void PredictAfterDisposeThrows()
        {
            var client = LoadedClient();
            client.Dispose();

            // ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => client.Predict(new LineInput { X = 1f }));
        }
    }
}
