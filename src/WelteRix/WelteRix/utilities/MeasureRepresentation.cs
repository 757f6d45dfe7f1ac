/*
 * Holds the state gathered for a set of score measures in one mutable object: the measure
 * elements, per-measure data lists, accumulated durations, barlines, nested note and duration
 * lists, a drawing-operations cache and several width values. Every field is reached only through
 * a get/set pair with no checks, so callers read and replace the state directly. Getters hand out
 * the stored list itself, so changes a caller makes to a returned list are seen by every other
 * holder of this object.
 */
using WelteRix.cacheDrawingOperations;
using System.Collections.Generic;

namespace WelteRix.utilities
{
    public class MeasureRepresentation
    {
        private List<scorepartwisePartMeasure> measures;
        private List<List<object>> measureData;
        private List<object> newLineMeasureData;
        private List<double> duracionesAcumuladas;
        private List<barline> barlines;
        /// <summary>
        /// Four levels of list nesting; nothing here indexes into it, so the meaning of each level
        /// is set by whoever fills it.
        /// </summary>
        private List<List<List<List<note>>>> notesLists;
        /// <summary>
        /// Three levels of nesting, one fewer than notesLists; no shape is enforced between the
        /// two.
        /// </summary>
        private List<List<List<double>>> durationsInMeasure;
        /// <summary>
        /// Not created by the constructor, so it stays null until setMeasureCacheDrawingOperations
        /// is called, and callers of the getter must handle null before that.
        /// </summary>
        private MeasureCacheDrawingOperations measureCacheDrawingOperations;
        private double measureDuration;
        private double measureWidth;
        private double measureWidthNewLine;
        /// <summary>
        /// Left to the C# default of 0 rather than assigned in the constructor, so all four widths
        /// start at 0.
        /// </summary>
        private double measureWidthFinal;

        /// <summary>
        /// Starts every list empty rather than null, so a caller can add to the getters' results
        /// straight away without a set call first.
        /// </summary>
        public MeasureRepresentation()
        {
            measures = new List<scorepartwisePartMeasure>();
            measureData = new List<List<object>>();
            newLineMeasureData = new List<object>();
            duracionesAcumuladas = new List<double>();
            barlines = new List<barline>();
            notesLists = new List<List<List<List<note>>>>();
            durationsInMeasure = new List<List<List<double>>>();

            measureDuration = 0;
            measureWidth = 0;
            measureWidthNewLine = 0;
        }

        public List<scorepartwisePartMeasure> getMeasures()
        {
            return measures;
        }

        /// <summary>
        /// Replaces the reference without copying or a null check; passing null makes getMeasures
        /// return null afterwards.
        /// </summary>
        public void setMeasures(List<scorepartwisePartMeasure> measures)
        {
            this.measures = measures;
        }

        public List<List<object>> getMeasureData()
        {
            return measureData;
        }

        public void setMeasureData(List<List<object>> measureData)
        {
            this.measureData = measureData;
        }

        public List<double> getDuracionesAcumuladas()
        {
            return duracionesAcumuladas;
        }

        public void setDuracionesAcumuladas(List<double> duracionesAcumuladas)
        {
            this.duracionesAcumuladas = duracionesAcumuladas;
        }

        public double getMeasureDuration()
        {
            return measureDuration;
        }

        public void setMeasureDuration(double measureDuration)
        {
            this.measureDuration = measureDuration;
        }

        public List<object> getNewLineMeasureData()
        {
            return newLineMeasureData;
        }

        public void setNewLineMeasureData(List<object> newLineMeasureData)
        {
            this.newLineMeasureData = newLineMeasureData;
        }

        public double getMeasureWidth()
        {
            return measureWidth;
        }

        public void setMeasureWidth(double measureWidth)
        {
            this.measureWidth = measureWidth;
        }

        public double getMeasureWidthNewLine()
        {
            return measureWidthNewLine;
        }

        public void setMeasureWidthNewLine(double measureWidthNewLine)
        {
            this.measureWidthNewLine = measureWidthNewLine;
        }

        public double getMeasureWidthFinal()
        {
            return measureWidthFinal;
        }

        public void setMeasureWidthFinal(double measureWidthFinal)
        {
            this.measureWidthFinal = measureWidthFinal;
        }

        public List<List<List<List<note>>>> getNotesLists()
        {
            return notesLists;
        }

        /// <summary>
        /// The list is stored as passed, so later changes by the caller to it or to any of its
        /// inner lists show up here too.
        /// </summary>
        public void setNotesLists(List<List<List<List<note>>>> notesLists)
        {
            this.notesLists = notesLists;
        }

        public List<List<List<double>>> getDurationsInMeasure()
        {
            return durationsInMeasure;
        }

        public void setDurationsInMeasure(List<List<List<double>>> durationsInMeasure)
        {
            this.durationsInMeasure = durationsInMeasure;
        }

        public List<barline> getBarlines()
        {
            return barlines;
        }

        public void setBarlines(List<barline> barlines)
        {
            this.barlines = barlines;
        }

        public MeasureCacheDrawingOperations getMeasureCacheDrawingOperations()
        {
            return measureCacheDrawingOperations;
        }

        public void setMeasureCacheDrawingOperations(MeasureCacheDrawingOperations measureCacheDrawingOperations)
        {
            this.measureCacheDrawingOperations = measureCacheDrawingOperations;
        }
    }

}
