/*
 * Shows the details of one AlimTalk message and lets the user delete it. OnBaseWindowParams stores
 * the message id and resolves a user id from the passed company id, and the Loaded handler then
 * asks an AlimTalkWorker for the detail. The completion callback fills mDataCtx, picks the target
 * text and binds the circle list. Deleting asks for confirmation, removes the message through the
 * worker, signals the shared AlimTalkEventHandler so that the list reloads, and closes the window.
 */
using System;
using GroupOffice.Common.BaseWindow;
using GroupOffice.AlimTalk.TransObject;
using GroupOffice.AlimTalk.Worker;
using System.Windows;
using System.Windows.Controls;
using GroupOffice.Config;
using GroupOffice.AlimTalk.Model;
using GroupOffice.Util;

namespace GroupOffice.AlimTalk {
/// <summary>
/// AlimTalkDetailWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class AlimTalkDetailWindow : GroupOffice.Common.BaseWindow.BaseWindow {

	/// <summary>
	/// Filled by the detail callback and set as DataContext only after a successful load, so
	/// bindings show nothing before that or after a failure.
	/// </summary>
	AlimTalkDetailWindowDataContext mDataCtx = new AlimTalkDetailWindowDataContext();

	string mMessageId;
	string mUserSeq;

	public AlimTalkDetailWindow() {
		InitializeComponent();

	}


	/// <summary>
	/// Expects a string array holding the message id at index 0 and a company id at index 1; a null
	/// or shorter array throws here. The company's UserId becomes mUserSeq, which both worker
	/// commands send. The identity value pairs this type with the message id, the same value the
	/// list window passes when it opens this window.
	/// </summary>
	protected override void OnBaseWindowParams(object arg){
		string[] args = arg as string[];
		mMessageId = args[0];
		mUserSeq = GroupOffice.Common.ApplicationCommonData.data.GroupCompany.GetCompanyInfo(args[1]).UserId;
		SetWindowIdentityValue(this.GetType(), mMessageId);

		base.OnBaseWindowParams(args);
	}


	private void BaseWindow_Loaded(object sender, RoutedEventArgs e) {
		initializeBaseWindow();

		DisableMaximizeButton();
		SetParentWindowCenterPosition();
		this.Icon = GroupOffice.Util.ImageUtil.IconToBitmapFram(GroupOffice.Properties.Resources.icon32);
		// Uses the message id and user id stored earlier by OnBaseWindowParams.
		loadMessageDetail(mMessageId);
	}

	
	protected override void SetOnTitleLeft(ContentPresenter presenter){

		SetTitleText(	GroupOffice.Properties.Resources.PUBSUB_DETAIL_TITLE,	presenter);
	}

	/// <summary>
	/// The callback is attached before the command is issued, so a result that arrives during the
	/// call is still handled.
	/// </summary>
	private void loadMessageDetail(string messageId)	{
		var alimTalkWorker = new AlimTalkWorker();
		alimTalkWorker.CommandComplete += (obj) => {
			if(obj.code.Equals( GroupOffice.Common.GOExCode.SUCCESS ) == true)
			{
				AlimTalkDetailTO resultTO = (AlimTalkDetailTO)obj.obj;

				mDataCtx.Message = resultTO.data.message;
				mDataCtx.MessageId = resultTO.data.messageId;
				mDataCtx.RecipientCount = resultTO.data.recipientCount;
				mDataCtx.ConfirmCount = resultTO.data.confirmCount;
				mDataCtx.CreatedAt = TimeUtil.ConvertAlimTalkDetailTime(resultTO.data.createdAt);

				// A missing or empty node list is shown as the all-target text; otherwise the
				// circle text is used and the circles are listed. With more than one valid
				// company, the company name is added on a second line, e.g. "<target
				// text>\n<CompanyName>".
				if(resultTO.data.accessTarget == null || resultTO.data.accessTarget.nodes == null || resultTO.data.accessTarget.nodes.Count == 0)
				{
					if(GroupOffice.Common.ApplicationCommonData.data.GroupCompany.GetValidCompaniesCount() > 1)
					{
						mDataCtx.TargetOption = GroupOffice.Properties.Resources.PUBSUB_TARGET_ALL + "\n" + GroupOffice.Common.ApplicationCommonData.data.GroupCompany.GetCompanyInfo(resultTO.data.companyId).CompanyName;
					}
					else
					{       
						mDataCtx.TargetOption = GroupOffice.Properties.Resources.PUBSUB_TARGET_ALL;
					}
				}
				else
				{
					if(GroupOffice.Common.ApplicationCommonData.data.GroupCompany.GetValidCompaniesCount() > 1)
					{
						mDataCtx.TargetOption = GroupOffice.Properties.Resources.PUBSUB_TARGET_CIRCLE + "\n" + GroupOffice.Common.ApplicationCommonData.data.GroupCompany.GetCompanyInfo(resultTO.data.companyId).CompanyName;
					}
					else
					{       
						mDataCtx.TargetOption = GroupOffice.Properties.Resources.PUBSUB_TARGET_CIRCLE;
					}




					// Set only in the circle branch, so in the all-target case the list box keeps
					// whatever it had.
					_TargetCircleListBox.ItemsSource = CircleData.convertCircleTOToCircleViewModel(resultTO.data.accessTarget.nodes);
				}

				// Assigned after every field is filled.
				this.DataContext = mDataCtx;
			}
			else
			{
				// On failure the error is shown and logged, and the window stays without data.
				GOMsgBox.Show(obj, null);

				Logger.writeError("loadTalkListPage code=" + obj.code + ", name=" + obj.name + ", message=" + obj.message);
			}
		};

		alimTalkWorker.GetTalkDetailCommand(messageId, mUserSeq);
	}

	/// <summary>
	/// On success, ReloadTalkList on the event handler singleton makes the open list window reload
	/// its current page before this window closes.
	/// </summary>
	private void RemoveTalk(string messageId) {
		AlimTalkWorker alimTalkWorker = new AlimTalkWorker();
		alimTalkWorker.CommandComplete += (obj) => {
			if(obj.code.Equals( GroupOffice.Common.GOExCode.SUCCESS ) == true)
			{
				AlimTalkEventHandler.Instance().ReloadTalkList();
				Close();
			}
			else
			{
				GOMsgBox.Show(obj, null);

				Logger.writeError("RemoveTalk fail code=" + obj.code + ", name=" + obj.name + ", result=" + obj.message);
			}
		};

		alimTalkWorker.RemoveTalkCommand(messageId, mUserSeq);
	}

	private void _DeleteButton_Click(object sender, RoutedEventArgs e) {
		// Removes the message only when the user answers yes.
		if(GroupOffice.Config.GOMsgBox.Show(GroupOffice.Properties.Resources.LAB_ALIM, GroupOffice.Properties.Resources.PUBSUB_DELETE_ALERT, MsgBoxButtonType.YESNO, this).Value)
		{
			RemoveTalk(mMessageId);
		}
	}

	private void _CloseButton_Click(object sender, RoutedEventArgs e) {
		this.Close();
	}
}
}
