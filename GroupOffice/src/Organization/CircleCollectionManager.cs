/*
 * Keeps the circle targets (departments, people and domain codes) in a WPF CompositeCollection
 * that can serve as an items source. The AddCircleFromModel overloads copy organisation view
 * models into circle view models. Each one is added only when isExistTargetCircle finds no item of
 * the same type with the same id. GetConvertCircleData turns the current collection into a
 * CircleData.
 */
using GroupOffice.AlimTalk.TransObject;
using GroupOffice.Organization.Model;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace GroupOffice.Organization
{
    class CircleCollectionManager
    {
        /// <summary>
        /// Replaced wholesale by the second constructor or by SetItemsSource. GetItemsSource
        /// returns this same instance, so a caller holding it sees later adds and removes.
        /// </summary>
        CompositeCollection targetCircleDataSource;

        public CircleCollectionManager()
        {
            targetCircleDataSource = new CompositeCollection();
        }

        public CircleCollectionManager(CompositeCollection data)
        {
            targetCircleDataSource = data;
        }

        public CompositeCollection GetItemsSource()
        {
            return targetCircleDataSource;
        }

        public void SetItemsSource(CompositeCollection data)
        {
            targetCircleDataSource = data;
        }

        public CircleData GetConvertCircleData()
        {
            return CircleData.convertCircleViewModelToCircleData(targetCircleDataSource);
        }

        /// <summary>
        /// Compares target only with items of exactly the same runtime type: departments by DeptId,
        /// people by UserInfo.UserId, domain codes by id. Other fields are ignored. So a department
        /// already present with IsSubInclude false is not added again with IsSubInclude true, and
        /// the same domain id under another codeType counts as a duplicate. A null target throws at
        /// GetType.
        /// </summary>
        private bool isExistTargetCircle(object target)
        {
            bool result = false;

            for (int i = 0; i < targetCircleDataSource.Count; i++)
            {
                if (targetCircleDataSource[i].GetType().Equals(target.GetType()))
                {
                    if (target.GetType().Equals(typeof(CircleDepartmentViewModel)))
                    {
                        result = ((CircleDepartmentViewModel)target).DeptId.Equals(((CircleDepartmentViewModel)targetCircleDataSource[i]).DeptId);
                    }
                    else if (target.GetType().Equals(typeof(CirclePersonViewModel)))
                    {
                        result = ((CirclePersonViewModel)target).UserInfo.UserId.Equals(((CirclePersonViewModel)targetCircleDataSource[i]).UserInfo.UserId);
                    }
                    else if (target.GetType().Equals(typeof(CircleDomainCodeViewModel)))
                    {
                        result = ((CircleDomainCodeViewModel)target).id.Equals(((CircleDomainCodeViewModel)targetCircleDataSource[i]).id);
                    }

                    if (result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        public void AddCircleFromModel(OrgaDepartmentViewModel model)
        {
            // Adds the department without its sub-departments.
            AddCircleFromModel(model, false);
        }

        public void AddCircleFromModel(OrgaDepartmentViewModel model, bool isSubInclude)
        {
            CircleDepartmentViewModel viewModel = new CircleDepartmentViewModel();

            viewModel.DeptId = model.DeptId;
            viewModel.DepartmentName = model.DepartmentName;
            viewModel.IsSubInclude = isSubInclude;
            
            if (!isExistTargetCircle(viewModel))
            {
                targetCircleDataSource.Add(viewModel);
            }
        }

        public void AddCircleFromModel(OrgaPersonViewModel model)
        {
            CirclePersonViewModel viewModel = new CirclePersonViewModel();

            viewModel.UserInfo = model.UserInfo;

            if (!isExistTargetCircle(viewModel))
            {
                targetCircleDataSource.Add(viewModel);
            }
        }

        public void AddCircleFromModel(DomainCodeViewModel model, string codeType)
        {
            CircleDomainCodeViewModel viewModel = new CircleDomainCodeViewModel();

            viewModel.id = model.id;
            viewModel.name = model.name;
            // codeType is stored lower-cased, so "DEPT" becomes "dept"; a null codeType throws
            // here.
            viewModel.codeType = codeType.ToLower();

            if (!isExistTargetCircle(viewModel))
            {
                targetCircleDataSource.Add(viewModel);
            }
        }

        public void RemoveCircle(object target)
        {
            // Null is ignored. Otherwise the item matching target under the collection's equality
            // is removed, and nothing changes if no item matches.
            if (target == null) return;
            targetCircleDataSource.Remove(target);
        }
    }
}
