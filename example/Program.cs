using System;
using System.IO;
using AutoMate.Plugins.Advanced.ML;
using Microsoft.ML;
using Microsoft.ML.Trainers;

// Train a tiny model on y = 2x (one thread, so the same every run) and save it, as a user would have done elsewhere.
var mlContext = new MLContext(seed: 1);
var rows = Array.ConvertAll(new[] { 1f, 2f, 3f, 4f, 5f, 6f }, x => new ModelInput { X = x, Label = 2 * x });
var data = mlContext.Data.LoadFromEnumerable(rows);
// The SDCA trainer reads features from the "Features" column and its label from "Label" by
// default, so these names must stay as they are.
var pipeline = mlContext.Transforms.Concatenate("Features", nameof(ModelInput.X))
    .Append(mlContext.Regression.Trainers.Sdca(new SdcaRegressionTrainer.Options { NumberOfThreads = 1 }));
var modelPath = Path.Combine(Path.GetTempPath(), "example-model.zip");
mlContext.Model.Save(pipeline.Fit(data), data.Schema, modelPath);

// Load it with the plug-in client and predict.
using var client = new MachineLearningClient();
client.LoadModel(modelPath, typeof(ModelInput), typeof(ModelOutput));
foreach (var x in new[] { 2.5f, 7f })
{
    var prediction = (ModelOutput)client.Predict(new ModelInput { X = x });
    Console.WriteLine($"X = {x}: predicted score {prediction.Score:F2}");
}

/// <summary>
/// The model's input: one feature and the label it was trained on.
/// </summary>
public class ModelInput
{
    public float X { get; set; }
    public float Label { get; set; }
}

/// <summary>
/// The model's output: the predicted score.
/// </summary>
public class ModelOutput
{
    /// <summary>
    /// Must be named Score to bind to the regression trainer's output column.
    /// </summary>
    public float Score { get; set; }
}
