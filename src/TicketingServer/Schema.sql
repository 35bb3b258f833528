-- 発券サーバーが使うテーブル（使う列のみ）
CREATE TABLE [汎用マスタ] (
    [ID]       nvarchar(10) NOT NULL,
    [設定端末] nvarchar(20) NOT NULL,
    [CodeI]    int          NULL
);
GO
