/*
 * Flattens a tree of SpusbDataTypeItem into a pre-order list: each node is followed by its
 * descendants. Every node becomes a new item carrying only LocationId, ProductId, VendorId and
 * Name, with Items null, and the input tree is left unchanged.
 */
using System;
using System.Collections.Generic;
using DalriNia.Models;

namespace DalriNia.Helpers
{
    public class WalkTheTreeHelper
    {
        public List<SpusbDataTypeItem> FlatTheTree(List<SpusbDataTypeItem> input)
        {
            try
            {
                // Returning an empty list rather than null lets callers add the result without a
                // null check.
                if (input == null || input.Count < 1)
                {
                    return new List<SpusbDataTypeItem>();
                }

                List<SpusbDataTypeItem> output = new List<SpusbDataTypeItem>();

                foreach (SpusbDataTypeItem unflattedItem in input)
                {
                    // Clearing Items keeps the output free of nesting.
                    SpusbDataTypeItem copyItem = new SpusbDataTypeItem()
                    {
                        LocationId = unflattedItem.LocationId,
                        ProductId = unflattedItem.ProductId,
                        VendorId = unflattedItem.VendorId,
                        Name = unflattedItem.Name,
                        Items = null,
                    };
                    output.Add(copyItem);
                    if (unflattedItem.Items != null && unflattedItem.Items.Count > 0)
                    {
                        // Example: root A with children B (which has child C) and D gives the
                        // order A, B, C, D.
                        List<SpusbDataTypeItem> flattedItems = FlatTheTree(unflattedItem.Items);
                        if (flattedItems != null && flattedItems.Count > 0)
                        {
                            output.AddRange(flattedItems);
                        }
                    }
                }
                return output;
            }
            catch (Exception)
            {
                // A null element makes its own level throw and return an empty list. When that
                // happens in a nested call, only that subtree's list is lost and the caller
                // carries on.
                return new List<SpusbDataTypeItem>();
            }
        }
    }
}
