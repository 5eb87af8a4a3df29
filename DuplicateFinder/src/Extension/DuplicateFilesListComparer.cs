/*
 * Orders DuplicateFilesList rows by one named column in a chosen direction, through the
 * non-generic IComparer interface. The constructor sets the column and direction. Compare then
 * picks a case by the column string and compares that property. For every column but GrpNumber,
 * ties are broken by GrpNumber in the same direction, so rows with equal values stay in
 * group-number order. The public fields can be changed between sorts, because Compare reads them
 * on each call.
 */
using System;
using DuplicateFinder.Core;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;

namespace DuplicateFinder.Extension
{
    public class DuplicateFilesListComparer : IComparer
    {
        /// <summary>
        /// Matched case-sensitively against the exact strings in Compare; any other value leaves
        /// every pair comparing as 0, so the comparer imposes no order at all.
        /// </summary>
        public string SortColumn;
        /// <summary>
        /// Descending order is made by swapping the operands of each CompareTo call rather than by
        /// negating the result.
        /// </summary>
        public ListSortDirection Direction;
        public DuplicateFilesListComparer(string column, System.ComponentModel.ListSortDirection Dir)
        {
            SortColumn = column;
            Direction = Dir;

        }
        public int Compare(object x, object y)
        {
            // Both arguments must be DuplicateFilesList instances; an object of any other type
            // makes the cast throw InvalidCastException.
            DuplicateFilesList t = (DuplicateFilesList)x;
            DuplicateFilesList s = (DuplicateFilesList)y;
            int result = 0;
            
            switch (SortColumn)
            {
                case "Name":
                    if (Direction == ListSortDirection.Ascending)
                    {
                        result = t.Name.CompareTo(s.Name);

                    }
                    else
                    {
                        result = s.Name.CompareTo(t.Name);

                    }
                    // Tie-break example: two rows with the same Name and GrpNumber 3 and 1 come
                    // out as 1 then 3 ascending, and as 3 then 1 descending.
                    if (result == 0)
                    {
                        if (Direction == ListSortDirection.Ascending)
                        {
                            result = t.GrpNumber.CompareTo(s.GrpNumber);
                        }
                        else
                        {
                            result = s.GrpNumber.CompareTo(t.GrpNumber);
                        }
                    }
                    break;
                case "Size":

                    if (Direction == ListSortDirection.Ascending)
                    {
                        result = t.SizeLong.CompareTo(s.SizeLong);
                    }
                    else
                    {
                        result = s.SizeLong.CompareTo(t.SizeLong);
                    }
                    if (result == 0)
                    {
                        if (Direction == ListSortDirection.Ascending)
                        {
                            result = t.GrpNumber.CompareTo(s.GrpNumber);
                        }
                        else
                        {
                            result = s.GrpNumber.CompareTo(t.GrpNumber);
                        }
                    }
                    break;
                case "Type":

                    if (Direction == ListSortDirection.Ascending)
                    {
                        result = t.Type.CompareTo(s.Type);
                    }
                    else
                    {
                        result = s.Type.CompareTo(t.Type);
                    }
                    if (result == 0)
                    {
                        if (Direction == ListSortDirection.Ascending)
                        {
                            result = t.GrpNumber.CompareTo(s.GrpNumber);
                        }
                        else
                        {
                            result = s.GrpNumber.CompareTo(t.GrpNumber);
                        }
                    }
                    break;
                // The column key and the property differ here: ModifiedDate sorts by
                // LastWriteDate, just as Size sorts by SizeLong.
                case "ModifiedDate":
                    if (Direction == ListSortDirection.Ascending)
                    {
                        result = t.LastWriteDate.CompareTo(s.LastWriteDate);
                    }
                    else
                    {
                        result = s.LastWriteDate.CompareTo(t.LastWriteDate);
                    }
                    if (result == 0)
                    {
                        if (Direction == ListSortDirection.Ascending)
                        {
                            result = t.GrpNumber.CompareTo(s.GrpNumber);
                        }
                        else
                        {
                            result = s.GrpNumber.CompareTo(t.GrpNumber);
                        }
                    }
                    break;
                case "HashCode":
                    if (Direction == ListSortDirection.Ascending)
                    {
                        result = t.HashCode.CompareTo(s.HashCode);
                    }
                    else
                    {
                        result = s.HashCode.CompareTo(t.HashCode);
                    }
                    if (result == 0)
                    {
                        if (Direction == ListSortDirection.Ascending)
                        {
                            result = t.GrpNumber.CompareTo(s.GrpNumber);
                        }
                        else
                        {
                            result = s.GrpNumber.CompareTo(t.GrpNumber);
                        }
                    }
                    break;
                // GrpNumber is the one column with no second key, so rows with equal group numbers
                // compare as 0.
                case "GrpNumber":
                    if (Direction == ListSortDirection.Ascending)
                    {
                        result = t.GrpNumber.CompareTo(s.GrpNumber);
                    }
                    else
                    {
                        result = s.GrpNumber.CompareTo(t.GrpNumber);
                    }
                    break;
            }


            // Negative puts x before y and positive puts it after; 0 leaves the pair's order to
            // the sorting algorithm.
            return result;
        }

    }
    
} 
