/*
 * Turns a step's contract annotations into drawing-ready records with SkiaSharp points and float
 * values, and rejects the whole step if any annotation fails validation or mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Intelligence;
namespace ValteVik.Windows.Export;
/// <summary>
/// Frame orders the corners, so Start (10,40) and End (30,20) give left 10, top 20, right 30,
/// bottom 40; Offset returns a shifted copy and leaves this record unchanged.
/// </summary>
internal sealed record RenderedAnnotation(System.Guid Id, RenderedAnnotationKind Kind, SKPoint Start, SKPoint End,
    string Text, uint ColorHex, float LineWidth, bool IsFilled, float Opacity, float FontSize,
    bool RequiresPrivacyReview) { public SKRect Frame => new(Math.Min(Start.X, End.X), Math.Min(Start.Y, End.Y), Math.Max(Start.X, End.X), Math.Max(Start.Y, End.Y)); public RenderedAnnotation Offset(float x, float y) { var c=this with { Start=new(Start.X+x,Start.Y+y), End=new(End.X+x,End.Y+y) }; return c; } }
/// <summary>
/// Kinds are matched by enum name, so an unmatched name throws ArgumentException; that,
/// InvalidDataException or OverflowException from any annotation aborts the list and is rethrown
/// naming the step.
/// </summary>
internal static class AnnotationParser { public static IReadOnlyList<RenderedAnnotation> Parse(IReadOnlyList<StepAnnotation> values, System.Guid stepID) { var items=new List<RenderedAnnotation>(values.Count); foreach(var a in values) try { a.Validated(); items.Add(new(a.Id,System.Enum.Parse<RenderedAnnotationKind>(a.Kind.ToString()),new((float)a.Start.X,(float)a.Start.Y),new((float)a.End.X,(float)a.End.Y),a.Text,a.ColorHex,(float)a.LineWidth,a.IsFilled,(float)a.Opacity,(float)a.FontSize,a.RequiresPrivacyReview)); } catch(System.Exception error) when (error is InvalidDataException||error is System.ArgumentException||error is System.OverflowException){throw new InvalidDataException($"Step {stepID} has an invalid annotation.",error);} return items; } }
