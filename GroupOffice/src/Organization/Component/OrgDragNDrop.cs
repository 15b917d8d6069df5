/*
 * Starts drag and drop from organization tree items. Mouse down records the start point and the
 * item's header, mouse up clears it, and moving with the left button held past the system drag
 * distance starts a copy drag. A multi-selection of more than one user is sent as a list of
 * people. Otherwise a person or department header is sent alone under the person format.
 */
using GroupOffice.Oranization;
using GroupOffice.Organization.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GroupOffice.Organization.Component
{
    /// <summary>
    /// 조직도에서 사용자/부서를 쪽지, 대화창으로 드래그.
    /// 한 항목은 OrgaPersonViewModel 형식(부서 포함, NoteMailWindow 가 부서 이름/메일을 읽는다), 여러 명 선택은 List&lt;OrgaPersonViewModel&gt; 형식으로 넘긴다.
    /// </summary>
    class OrgDragNDrop
    {
        private OrganizationPage mPage;
        private Point mStartPoint;
        /// <summary>
        /// Non-null only between a button press on an item and either the drag start or the button
        /// release.
        /// </summary>
        private object mDragItem;

        public OrgDragNDrop(OrganizationPage organizationPage)
        {
            mPage = organizationPage;
        }

        public void PreviewMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            mStartPoint = e.GetPosition(null);
            // sender must be a TreeViewItem; its Header is the bound view model.
            mDragItem = ((TreeViewItem)sender).Header;
        }

        public void PreviewMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            mDragItem = null;
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (mDragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector diff = mStartPoint - e.GetPosition(null);
            // A drag starts once the movement reaches the threshold on either axis.
            if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            DataObject dataObject;
            // A multi-selection wins over the item under the pointer. Without one, departments
            // match only by exact type, and any header that is neither a person nor a department
            // cancels the drag.
            if (mPage.mMultiSelectedUser.GetItems().Count > 1)
                dataObject = new DataObject(typeof(List<OrgaPersonViewModel>), new List<OrgaPersonViewModel>(mPage.mMultiSelectedUser.GetItems()));
            else if (mDragItem is OrgaPersonViewModel || mDragItem.GetType() == typeof(OrgaDepartmentViewModel))
                dataObject = new DataObject(typeof(OrgaPersonViewModel), mDragItem);
            else
                return;

            // Cleared first, so further moves do not start another drag until the next press.
            mDragItem = null;
            DragDrop.DoDragDrop((DependencyObject)sender, dataObject, DragDropEffects.Copy);
        }
    }
}
