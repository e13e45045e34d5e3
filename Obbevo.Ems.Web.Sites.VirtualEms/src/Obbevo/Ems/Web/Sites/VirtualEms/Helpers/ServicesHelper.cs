/*
 * Turns a services data set into category models for the room request page and serializes them,
 * with rule parameters, as JSON. GetCategoryJsonForRoomRequestLoad builds the parameter block and
 * hands the model to PopulateCategories. PopulateCategories first lowers each package resource's
 * available quantity to what its child items allow, then walks every Categories row. Each category
 * ends up in one of two lists: the unavailable list with a cutoff message, or the available list
 * with its category groups, default resources, resource groups, package items, services and
 * user-defined questions. UdfQuestions is the only table checked for before use; when it is
 * present, UdfItems is read as well.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.Reservations;
    using Obbevo.Ems.UserDefinedFields;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
    using AutoMapper;
    using Newtonsoft.Json;
    using static Obbevo.Ems.Web.Sites.VirtualEms.ServerApi;
    using Obbevo.Core;
    using Resources;

    public static class ServicesHelper
    {
        /// <summary>
        /// Reads reservation.RulesTemplate, so the reservation and its template must be non-null.
        /// SetServiceTimesFromBooking comes from EMS parameters alone, while the restrict-time and
        /// estimated-count values use the named template parameter with the EMS parameter as
        /// fallback.
        /// </summary>
        public static string GetCategoryJsonForRoomRequestLoad(DataSet cats, Reservation reservation)
        {
            var model = new CategoryServicesModel
            {
                CategoryParameters = new CategoryParametersModel
                {
                    SetServiceTimesFromBooking = EmsParameters.SetServiceTimesFromBooking,
                    AddServicesRestrictSOTimeToEvent = reservation.RulesTemplate.GetParameter("Vems_Services_RestrictSOTimeToEvent", EmsParameters.AddServicesRestrictSOTimeToEvent),
                    SetEstimatedCountFromAttendance = reservation.RulesTemplate.GetParameter("VEMS_Services_PopulateEstimatedCount", EmsParameters.SetEstimatedCountFromAttendance),

                    // Grab from the rules template first, if EMS Parameter will fall back on that
                    DefaultAttendance = reservation.RulesTemplate.GetParameter("VEMS_Reservations_DefaultAttendance", EmsParameters.ReservationsDefaultAttendance)
                }
            };

            // PopulateCategories fills the model's lists in place, so it must run before
            // serialization.
            PopulateCategories(model, cats);
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// Adds the categories of one data set to the model, each to its available or unavailable
        /// list.
        /// </summary>
        public static void PopulateCategories(CategoryServicesModel model, DataSet cats)
        {
            var resourcesTable = cats.Tables["Resources"];
            var packagesRows = cats.Tables["ResourcePackages"];
            var udfTable = cats.Tables.Contains("UdfQuestions") ? cats.Tables["UdfQuestions"] : null;

            // We looked at logic in code that was calling ResourceStore.HasPackageOverlap, but in the stored procedure the usage
            // of AvailableUsingCutoffDays incorporated the usage of MaintainInventory, so for that reason I in included
            // 'MaintainInventory' in the filter here.
            if (packagesRows.Columns.Contains("UnavailableDueToCutoffDays"))
            {
                // The package pass runs only when ResourcePackages has the
                // UnavailableDueToCutoffDays column. Each resource row is treated as a possible
                // package: its children are the rows whose PackageResourceId equals its ResourceId
                // and that maintain inventory.
                foreach (DataRow row in resourcesTable.Rows)
                {
                    var packageUpdateDv = new DataView(packagesRows, string.Format("PackageResourceId = {0} AND MaintainInventory = true", row["ResourceId"]), string.Empty, DataViewRowState.CurrentRows);
                    int packageUpdateQtyAvailable = int.MaxValue;

                    // With no such children the resource row is left unchanged. With children, the
                    // row is marked as keeping inventory and its QuantityAvailable becomes the
                    // fewest whole packages the children allow.
                    if (packageUpdateDv.Count > 0)
                    {
                        row["MaintainInventory"] = true;
                        foreach (DataRowView packageUpdateResource in packageUpdateDv)
                        {
                            // Example: a child with QuantityAvailable 10 and Quantity 3 gives
                            // floor(3.33) = 3, and another with 5 and 1 gives 5, so the package
                            // gets 3.
                            var calcMinAvailable = (int)Math.Floor(packageUpdateResource["QuantityAvailable"].GetDouble() / packageUpdateResource["Quantity"].GetDouble());
                            // The running minimum starts at int.MaxValue, so an item that yields 0
                            // keeps the package at 0. A Quantity of 0 makes the double
                            // division infinite or NaN before the int cast.
                            if (calcMinAvailable < packageUpdateQtyAvailable)
                            {
                                packageUpdateQtyAvailable = calcMinAvailable;
                            }
                        }

                        // This overwrites the resource row itself, so the later mapping of this
                        // resource reads the reduced quantity.
                        row["QuantityAvailable"] = packageUpdateQtyAvailable;
                    }
                }
            }

            var availableCategories = new List<CategoryModel>();
            // boundTable is an empty clone used as a one-row buffer. It is cleared and refilled
            // for each category so AutoMapper's data reader sees exactly that row, and
            // FirstOrDefault takes the single mapped model.
            var boundTable = cats.Tables["Categories"].Clone();
            // Holds the ids of default resources already placed for the current category, and is
            // cleared for each category.
            var processedResources = new List<int>();

            //Need to map Categories -> Categories groups -> resources
            foreach (DataRow row in cats.Tables["Categories"].Rows)
            {
                var c = new CategoryModel();

                boundTable.Clear();
                boundTable.LoadDataRow(row.ItemArray, LoadOption.Upsert);
                c = AutoMapper.Mapper.DynamicMap<IDataReader, List<CategoryModel>>(boundTable.CreateDataReader()).FirstOrDefault();

                // Only the CAT and RSO type codes set AvailableService; other codes keep the
                // mapped value.
                if (c.ResourceCategoryTypeCode == "CAT" || c.ResourceCategoryTypeCode == "RSO")
                {
                    c.AvailableService = true;
                }

                // The three cutoff checks run in order, and each one found true overwrites the
                // message. A missed cutoff time or past cutoff therefore wins over missed hours,
                // which wins over missed days. Each column is optional and is read only if
                // present.
                var unavailableMessage = string.Empty;

                if (row.Table.Columns.Contains("UnavailableDueToCutoffDays") && row["UnavailableDueToCutoffDays"].GetBool() == true)
                {
                    unavailableMessage = string.Format(Messages.ServicesUnavailableCutoffDaysMissed, row["CategoryDescription"], row["CutoffDays"]);
                }

                if (row.Table.Columns.Contains("UnavailableDueToCutoffHours") && row["UnavailableDueToCutoffHours"].GetBool() == true)
                {
                    unavailableMessage = string.Format(Messages.ServicesUnavailableCutoffHoursMissed, row["CategoryDescription"], row["CutoffHours"]);
                }

                if ((row.Table.Columns.Contains("UnavailableDueToCutoffTime") && row["UnavailableDueToCutoffTime"].GetBool() == true)
                    || (row.Table.Columns.Contains("UnavailableDueToCutoffInPast") && row["UnavailableDueToCutoffInPast"].GetBool() == true))
                {
                    unavailableMessage = string.Format(Messages.ServicesUnavailableMissedCutoffTime, row["CategoryDescription"]);
                }

                // A category with any cutoff message goes to UnavailableCategories without its
                // groups, services or questions; only the rest are built out further.
                if (!string.IsNullOrEmpty(unavailableMessage))
                {
                    c.UnavailableMessage = unavailableMessage;
                    model.UnavailableCategories.Add(c);
                }
                else
                {
                    // create category groups
                    var defaultCategories = cats.Tables["CategoryGroups"].Select($"CategoryId = 0");       // DEFAULT CATEGORIES
                    // These are this category's own groups. The defaultCategories rows above carry
                    // CategoryId 0, and their first row serves as the template for the default
                    // group.
                    var categoryGroups = cats.Tables["CategoryGroups"].Select($"CategoryId = {row["CategoryId"]}");
                    var boundCategoryGroup = cats.Tables["CategoryGroups"].Clone();
                    processedResources.Clear();

                    foreach (var group in categoryGroups)
                    {
                        boundCategoryGroup.Clear();
                        boundCategoryGroup.LoadDataRow(group.ItemArray, true);
                        var groupMap = AutoMapper.Mapper.DynamicMap<IDataReader, List<CategoryGroupModel>>(boundCategoryGroup.CreateDataReader()).FirstOrDefault();

                        // A resource belongs to a group when both its category id and its group id
                        // match the group row. The filter is a DataTable expression built from the
                        // row values.
                        foreach (var res in resourcesTable.Select($"categoryid={group["CategoryId"]} AND categoryGroupId={group["CategoryGroupId"]}"))
                        {
                            // Each resource is mapped through its own one-row clone of the
                            // Resources table.
                            var boundres = resourcesTable.Clone();
                            boundres.LoadDataRow(res.ItemArray, LoadOption.Upsert);

                            // Automapper is *awesome*. Map datatables to our models.
                            var resMap = AutoMapper.Mapper.DynamicMap<IDataReader, List<ResourceModel>>(boundres.CreateDataReader()).FirstOrDefault();
                            // These four values are set from the row after mapping; a blank
                            // DefaultQuantity becomes 1.
                            resMap.QuantityAvailable = res["QuantityAvailable"].GetInt();
                            resMap.MinQuantity = res["MinQuantity"].GetDouble();
                            resMap.DefaultQuantity = !string.IsNullOrEmpty(res["DefaultQuantity"].ToString()) ? res["DefaultQuantity"].GetDouble() : 1;
                            resMap.Serves = res["Serves"].GetDouble();

                            var resourceGroups = GetResourceGroupsForResource(cats.Tables["ResourceGroups"], cats.Tables["ResourceItems"], res);

                            // A resource with resource groups is flagged as a group and is never
                            // also treated as a package, because the package branch is an else.
                            if (resourceGroups.Count > 0)
                            {
                                resMap.ResourceGroups.AddRange(resourceGroups);
                                resMap.IsResourceGroup = true;
                            }
                            else if (res["PackageId"].GetInt() > 0)
                            {
                                // A PackageId above zero makes the resource a package. Its child
                                // items are the ResourcePackages rows whose PackageResourceId
                                // equals that PackageId, copied field by field.
                                resMap.IsPackage = true;
                                foreach (var childPkgItem in cats.Tables["ResourcePackages"].Select($"PackageResourceId = {res["PackageId"]}"))
                                {
                                    var childItemModel = new ResourcePackageItemModel
                                    {
                                        Alert = childPkgItem["Alert"].ToString(),
                                        ResourceID = childPkgItem["ResourceID"].GetInt(),
                                        PackageResourceID = childPkgItem["PackageResourceID"].GetInt(),
                                        MaintainInventory = childPkgItem["MaintainInventory"].GetBool(),
                                        Quantity = childPkgItem["Quantity"].GetInt(),
                                        QuantityAvailable = childPkgItem["QuantityAvailable"].GetInt(),
                                        ResourceDescription = childPkgItem["ResourceDescription"].ToString()
                                    };

                                    resMap.ResourcePackageItems.Add(childItemModel);
                                }
                            }

                           groupMap.Resources.Add(resMap);
                        }

                        // default resources
                        var resources = resourcesTable.Select($"categoryid={group["CategoryId"]} AND categoryGroupId=0");

                        // Default resources are those of the group's category with group id 0, and
                        // they are looked up again for every group of the category.
                        if (resources != null && resources.Length > 0)
                        {
                            CategoryGroupModel defaultGroupModel = null;

                            // The default group model is mapped from the first CategoryId 0 row.
                            // Its category id and group id are set to this category and 0 as
                            // resources are added.
                            if (defaultCategories != null && defaultCategories.Length > 0)
                            {
                                boundCategoryGroup.Clear();
                                boundCategoryGroup.LoadDataRow(defaultCategories[0].ItemArray, true);
                                defaultGroupModel = AutoMapper.Mapper.DynamicMap<IDataReader, List<CategoryGroupModel>>(boundCategoryGroup.CreateDataReader()).FirstOrDefault();
                            }

                            foreach (var res in resources)
                            {
                                var boundres = resourcesTable.Clone();
                                boundres.LoadDataRow(res.ItemArray, LoadOption.Upsert);

                                // Automapper is *awesome*. Map datatables to our models.
                                var resMap = AutoMapper.Mapper.DynamicMap<IDataReader, List<ResourceModel>>(boundres.CreateDataReader()).FirstOrDefault();
                                resMap.QuantityAvailable = res["QuantityAvailable"].GetInt();
                                resMap.MinQuantity = res["MinQuantity"].GetInt();
                                resMap.DefaultQuantity = res["DefaultQuantity"].GetInt();
                                resMap.Serves = res["Serves"].GetInt();
                                // The first group of a category adds every default resource and
                                // records its id. For a later group the same resources are all
                                // recorded already, so each one sets defaultGroupModel to null and
                                // no second default group is added.
                                if (!processedResources.Contains(res["ResourceId"].GetInt()))
                                {
                                    var resourceGroups = GetResourceGroupsForResource(cats.Tables["ResourceGroups"], cats.Tables["ResourceItems"], res);
                                    if (resourceGroups.Count > 0)
                                    {
                                        // The default group takes the category's description only
                                        // when one of its resources has resource groups.
                                        defaultGroupModel.GroupDescription = c.CategoryDescription;
                                        resMap.ResourceGroups.AddRange(resourceGroups);
                                        resMap.IsResourceGroup = true;
                                    }
                                    defaultGroupModel.CategoryId = c.CategoryId;
                                    defaultGroupModel.CategoryGroupId = 0;
                                    defaultGroupModel.Resources.Add(resMap);
                                    processedResources.Add(res["ResourceId"].GetInt());
                                }
                                else
                                {
                                    defaultGroupModel = null;
                                }
                            }
                            // When kept, the default group is added ahead of the named group it
                            // was found with.
                            if (defaultGroupModel != null)
                                c.CategoryGroups.Add(defaultGroupModel);
                        }

                        c.CategoryGroups.Add(groupMap);
                    }

                    // Services are matched to the category by CategoryId only, each reduced to its
                    // id and service type description.
                    var services = cats.Tables["CategoryServices"].Select("CategoryId = " + row["CategoryId"].ToString());

                    foreach (var service in services)
                    {
                        var categoryService = new CategoryService()
                        {
                            Id = service["CategoryServiceId"].GetInt(),
                            Description = service["ServiceTypeDescription"].ToString()
                        };

                        c.CategoryServices.Add(categoryService);
                    }

                    if (udfTable != null)
                    {
                        // This category's questions are copied into an empty clone so the
                        // collection receives only them, while the whole UdfItems table is passed
                        // alongside.
                        var udfQuestions = cats.Tables["UdfQuestions"].Select("CategoryId = " + row["CategoryId"].ToString());
                        var boundUdfQuestions = cats.Tables["UdfQuestions"].Clone();

                        foreach (var item in udfQuestions)
                        {
                            boundUdfQuestions.LoadDataRow(item.ItemArray, LoadOption.Upsert);
                        }

                        var udfQuestionsCollection = new UserDefinedFieldsCollection();
                        udfQuestionsCollection.LoadCollectionFromTables(boundUdfQuestions, cats.Tables["UdfItems"]);

                        c.UserDefinedFields = udfQuestionsCollection.ToList();
                    }

                    // Only categories without a cutoff message reach the available list.
                    model.AvailableCategories.Add(c);
                }
            }
        }
    }
}
