using System;
using System.Collections.Generic;
using System.Linq;

namespace Melledor.StreamingServer.Filters
{
    public enum enFilterOperator
    {
        NONE,
        AND,
        OR
    }

    public enum enFilterField
    {
        Source,
        Severity,
        User,
        Subject,
        Text
    }

    public class Filter
    {
        private enFilterOperator _filterOperator = enFilterOperator.NONE;
        private string _filterField = "";
        private string _filterValue = "";


        public Filter()
        {
        }

        public Filter(enFilterOperator op, string field, string value)
        {
            _filterOperator = op;
            _filterField = field;
            _filterValue = value;
        }

        public enFilterOperator Operator
        {
            get { return _filterOperator; }
            set { _filterOperator = value; }
        }

        public string FilterField
        {
            get { return _filterField; }
            set { _filterField = value; }
        }

        public string FilterValue
        {
            get { return _filterValue; }
            // Strips pipes because FilterStringOutput and GetFilters use "|" as the section
            // delimiter; the constructor assigns the field directly and skips this.
            set { _filterValue = value.Replace("|", ""); }
        }

        public override string ToString()
        {
            switch (_filterOperator)
            {
                case enFilterOperator.AND:
                case enFilterOperator.OR:
                    return _filterOperator.ToString();
                default:
                    return string.Format("{0} = {1}", FilterField, FilterValue);
            }
        }

        public string FilterStringOutput
        {
            // Produces "Operator|Field|Value", e.g. "AND|User|bob", the line format GetFilters
            // parses back.
            get { return string.Format("{0}|{1}|{2}",Operator.ToString(),FilterField,FilterValue); }
        }
    }


    public class FilterHelper
    {
        /// <summary>
        /// Gets the filter field type according to "enum"'s name
        /// </summary>
        /// <param name="field">Name of the field</param>
        /// <returns>Enum field</returns>
        public static enFilterField GetFilterFieldType(string field)
        {
            // Exact, case-sensitive match on the enum name; a null or unknown name falls through
            // to Source.
            foreach (var field1 in Enum.GetValues(typeof(enFilterField)).Cast<enFilterField>())
                if (field1.ToString() == field)
                    return field1;
            return enFilterField.Source; // Default
        }

        /// <summary>
        /// Performs filter rule, where in the event that none of the available fields specified by
        /// the user's filters exists in the data being processed, the data will not be blocked. Blocking will
        /// only occur in the event ANY of the fields specified by the user's filters appear in the data being 
        /// processed and does not contain the filter's value.
        /// </summary>
        /// <param name="filters">Filter definition(s) from user</param>
        /// <param name="dataAsFilter">Dynamically created filter(s) from log data being processed</param>
        /// <returns>Success</returns>
        public static bool DoesFilterMatch(List<Filter> filters, List<Filter> dataAsFilter)
        {
            try
            {
                // If there are no filters then the log matches
                if (filters.Count == 0 || dataAsFilter.Count == 0)
                    return true;

                var doFilter = false;
                // The log data must contain filter fields for filtering to be possible
                foreach (var log in dataAsFilter)
                    if (log.FilterValue.Length > 0)
                        doFilter = true;
                if (!doFilter) 
                    return true;

                // Dissect the filters and iterate through them
                for (var i = 0; i < filters.Count; i++)
                {
                    // Each pass builds one set whose filters must all pass; sets are alternatives,
                    // so the first fully passing set returns true.
                    var redo = false;
                    var filterSet = new List<Filter>();
                    // Get the next filter, this will be added to our "filter-set"
                    var f0 = filters[i];
                    filterSet.Add(f0);

                    // Start at the next element and check all the filters
                    for (var j = i + 1; j < filters.Count; j++)
                    {
                        var f1 = filters[j];
                        // If we encounter an "OR" then we--
                        // Exit the loop, ignore all operators in the "filter-set", and start
                        // a new "filter-set", but make sure we add it to the control statement of the main loop
                        if (f1.Operator == enFilterOperator.OR)
                        {
                            // The outer loop's increment then moves i past this OR entry, so the
                            // next set starts at the filter after it.
                            i = j;
                            break;
                        }
                        // If the operator is not AND then: add it to the "filter-set", skip an element, and continue
                        if (f1.Operator != enFilterOperator.AND)
                        {
                            filterSet.Add(f1);
                            i += 2;
                        }
                    }

                    // Dissect the current "filter-set" and iterate through it
                    var status = true;
                    // Iterate through all the filters in the current "filter-set"
                    foreach (var filter in filterSet)
                    {
                        // Iterate through all the filter-fields available for this log
                        foreach (var log in dataAsFilter)
                        {
                            // If the field being processed matched the current filter's field then
                            // perform the actual filter test.
                            if (filter.FilterField == log.FilterField)
                            {
                                // If the value present in the current filter's value is not contained by the field's value
                                // Make sure to report filter failure
                                if (!log.FilterValue.ToLower().Contains(filter.FilterValue.ToLower()))
                                {
                                    status = false;
                                    break;
                                }
                            }
                        }
                        // In the event of failure we should exit the current "filter-set"
                        if (!status) break;
                    }
                    // In the event of success we should return
                    if (status)
                        return true;
                }
                return false; // Otherwise report failure
            }
            catch (Exception)
            {
                // Any exception blocks the data rather than letting it pass.
                return false;
            }
        }

        /// <summary>
        /// Converts a string of filters into a list of filters
        /// </summary>
        /// <param name="filtersString">Filter string, each filter is separated
        /// by a newline character. Each filter has three sections delimited by the
        /// pipe ("|") symbol. The first section is the filter operator, the second section is the
        /// filter field, and the last section is the filter's value</param>
        /// <returns>List of filters</returns>
        public static List<Filter> GetFilters(string filtersString)
        {
            var filters = new List<Filter>();
            try
            {
                // Each filter is separated by a newline character
                var filtersList = filtersString.Split('\n');
                foreach (var x in filtersList)
                {
                    // Each filter has three sections delimited by the pipe ("|") symbol
                    var filterComponents = x.Split('|');
                    // If there were 3 sections in the filter then add the filter to the list
                    // If there were not three sections in the filter then the filter is considered
                    // corrupt and will not be added to the list of filters
                    if (filterComponents.Length < 3) continue;
                    var filter = new Filter();
                    // An unrecognised operator leaves the default NONE.
                    switch (filterComponents[0])
                    {
                        case "NONE":
                            filter.Operator = enFilterOperator.NONE;
                            break;
                        case "AND":
                            filter.Operator = enFilterOperator.AND;
                            break;
                        case "OR":
                            filter.Operator = enFilterOperator.OR;
                            break;
                    }
                    filter.FilterField = filterComponents[1];
                    filter.FilterValue = filterComponents[2];
                    filters.Add(filter);
                }
            }
            catch (Exception)
            {
            }
            return filters;
        }

        public static string GetFiltersString(List<Filter> filters)
        {
            var filterStr = "";
            for (var i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];
                // Newline only between entries, matching the split in GetFilters, so no empty
                // trailing line is produced.
                if(i > 0)
                    filterStr += "\n";
                filterStr += filter.FilterStringOutput;
            }
            return filterStr;
        }
    }
}
